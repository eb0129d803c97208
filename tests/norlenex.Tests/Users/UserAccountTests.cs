using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Users;
using norlenex.Tests.WebApi;
using norlenex.Util;
using Norlenex.WebApi;
using Xunit;

namespace norlenex.Tests.Users
{
    /// <summary>
    /// The user account views' models against the stand-in server: sign-up with the code from the
    /// server's log, sign-in, the remembered sign-in, nickname and sign-out.
    /// </summary>
    [Collection("Editor app")]
    public class UserAccountTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public UserAccountTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>The editor's view model, from the program's service container (the start-up
        /// builds the container; with no desktop lifetime it opens no window).</summary>
        internal static AppViewModel App
        {
            get
            {
                if (norlenex.Editor.App.ServiceProvider == null)
                {
                    new norlenex.Editor.App().OnFrameworkInitializationCompleted();
                    norlenex.Editor.App.ServiceProvider.GetRequiredService<AppViewModel>();
                    AppViewModel.Initialize("pl");
                }
                return norlenex.Editor.App.ServiceProvider.GetRequiredService<AppViewModel>();
            }
        }

        /// <summary>Runs the UI thread's jobs until the condition holds (the API calls answer on
        /// worker threads).</summary>
        internal static void WaitUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
        }

        /// <summary>Signs up through the sign-up view's model; it signs in on success.</summary>
        internal static void SignUp(StandInServer server, string mobile, string password)
        {
            var regist = new RegistViewModel { Account = mobile, Password = password, AcceptAgreement = true };
            var done = false;
            regist.RegistSuccess += (s, e) => done = true;
            regist.GetVerifyCode();
            WaitUntil(() => File.Exists(Path.Combine(server.DataDir, "codes.log")) && File.ReadAllText(Path.Combine(server.DataDir, "codes.log")).Contains(mobile + " "));
            regist.VerifyCode = server.LastCode(mobile);
            Assert.True(regist.CanRegist);
            regist.StartRegist();
            WaitUntil(() => done);
        }

        private static void LogOut(UserViewModel user)
        {
            // The sign-in's own requests are answered first, and the server's sign-out (a task of its
            // own) ends before the next sign-in: either one answered later would undo that sign-in.
            WaitUntil(() => StandInServer.Quiet);
            user.Logout();
            WaitUntil(() => !user.IsLogined && !ApiBase.IsLogined && StandInServer.Quiet);
        }

        [AvaloniaFact]
        public void NewUser_SignsUp_SignsIn_ChangesNickname_AndSignsOut()
        {
            var user = App.User;
            SignUp(_server, "13900017001", "secret17");
            Assert.True(user.IsLogined);
            LogOut(user);
            Assert.Equal(string.Empty, new LoginViewModel().Account);

            var login = new LoginViewModel { Account = "13900017001", Password = "secret17" };
            login.Login();
            WaitUntil(() => user.IsLogined);
            Assert.Equal("13900017001", user.Name);

            var account = new PersonalAccountViewModel();
            var nickname = new NicknameEditViewModel { Nickname = "  Shelf labels  " };
            nickname.ModifySuccess += account.OnModifySuccess;
            nickname.StartNicknameEdit();
            WaitUntil(() => user.Nick == "Shelf labels");
            Assert.Equal("Shelf labels", user.DisPlayNick);

            LogOut(user);
            Assert.Null(user.Nick);
        }

        [AvaloniaFact]
        public void RememberedSignIn_SignsInAtStart_OnlyWithinSevenDays()
        {
            var user = App.User;
            SignUp(_server, "13900017002", "secret17");
            var login = new LoginViewModel { Account = "13900017002", Password = "secret17" };
            login.Login();
            WaitUntil(() => !login.IsLogining);
            var remembered = EnvironmentUtil.GetLoginInfoFileName();
            var saved = File.ReadAllText(remembered);
            Assert.DoesNotContain("secret17", saved);

            void SignedInDaysAgo(int days)
            {
                var info = JsonUtil.Deserialize<LoginViewModel.LoginInfo>(saved);
                info.LastLoginTime = DateTime.Now.AddDays(-days);
                File.WriteAllText(remembered, JsonUtil.ToJsonString(info));
                user.UpdateUserInfo(null);
                user.IsLogined = false;
            }

            SignedInDaysAgo(8);
            user.TryAutoLogin();
            Thread.Sleep(500);
            Assert.False(user.IsLogined);

            SignedInDaysAgo(6);
            user.TryAutoLogin();
            WaitUntil(() => user.IsLogined);
            Assert.Equal("13900017002", user.Name);
            LogOut(user);
        }

        [AvaloniaFact]
        public void Industry_IsChosenFromTheServersList_AndSaved()
        {
            var user = App.User;
            SignUp(_server, "13900017003", "secret17");
            WaitUntil(() => IndustryManager.GetIndustrys(App.Settings.Language)?.Count > 1);

            // What the account window's industry dialog does: its list, the choice, OK.
            var change = new IndustryChangeViewModel();
            var account = new PersonalAccountViewModel();
            change.ModifySuccess += account.OnModifySuccess;
            change.SelectedItem = change.Items.Last();
            change.StarIndustryChange();
            WaitUntil(() => user.IndustryId == change.SelectedItem.id);
            LogOut(user);
        }
    }
}
