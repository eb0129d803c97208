/*
 * Sends a feedback form with one attached picture through FeedBackViewModel and checks what the
 * server stored. The test signs up and writes an 8×8 PNG to the temp folder. It then resolves that
 * PNG to an IStorageFile through a window's storage provider and gives it to a picker that returns
 * it without a dialog. After the upload settles and Submit raises SubmitSuccess, it reads
 * store.json in the server's data folder. Finally it checks that the feedback's image path names a
 * file saved under the server's files folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels.Home;
using norlenex.Tests.WebApi;
using Xunit;
using static norlenex.Tests.Users.UserAccountTests;

namespace norlenex.Tests.Users
{
    /// <summary>
    /// The Home page's feedback form against the stand-in server.
    /// </summary>
    [Collection("Editor app")]
    public class FeedBackTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public FeedBackTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>The file picker with the user's pick already made.</summary>
        private sealed class PickedFile(IStorageFile file) : IFileDialogService
        {
            public void Initialize(Visual visual) { }
            /// <summary>
            /// Returns the one file whatever the title, multiplicity or filters are.
            /// </summary>
            public Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple, params FilePickerFileType[] filters) => Task.FromResult<IReadOnlyList<IStorageFile>>([file]);
            public Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple, string suggestedStartLocation, params FilePickerFileType[] filters) => OpenFilesAsync(title, allowMultiple, filters);
            /// <summary>
            /// Saving and folder picking throw, so any use of them fails the test loudly.
            /// </summary>
            public Task<IStorageFile> SaveFileAsync(string title, string defaultFileName, params FilePickerFileType[] filters) => throw new NotSupportedException();
            public Task<IStorageFile> SaveFileAsync(string title, string defaultFileName, string suggestedStartLocation, params FilePickerFileType[] filters) => throw new NotSupportedException();
            public Task<IStorageFolder> SelectFolderAsync(string title, string defaultFolder = null) => throw new NotSupportedException();
        }

        [AvaloniaFact]
        public void FeedBack_WithAPicture_ArrivesAtTheServer()
        {
            _ = App;
            SignUp(_server, "13900018201", "secret18");
            // The N format gives 32 hex digits without hyphens, making the name unique for each
            // run.
            var path = Path.Combine(Path.GetTempPath(), $"feedback{Guid.NewGuid():N}.png");
            using (var picture = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(8, 8))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(picture, path);
            var window = new Window();
            IStorageFile file = null;
            // ContinueWith stores the result, and WaitUntil polls for completion. t.Result would
            // rethrow if the lookup faulted.
            var find = window.StorageProvider.TryGetFileFromPathAsync(path).ContinueWith(t => file = t.Result);
            WaitUntil(() => find.IsCompleted);

            // The form's picture button, then its text and send.
            var feedback = new FeedBackViewModel(new PickedFile(file)) { Content = "Labels print too light" };
            // The returned task is discarded; completion is observed through Images.Count reaching
            // 1 and IsImageUploading turning false.
            _ = feedback.UploadImage();
            WaitUntil(() => feedback.Images.Count == 1 && !feedback.IsImageUploading);
            var sent = false;
            // The handler is subscribed before Submit so the event cannot be missed.
            feedback.SubmitSuccess += (s, e) => sent = true;
            feedback.Submit();
            WaitUntil(() => sent);

            // The record is matched by its leading text; Single fails if none or several records
            // match.
            var stored = JsonNode.Parse(File.ReadAllText(Path.Combine(_server.DataDir, "store.json")))!["feedback"]!.AsArray()
                .Single(f => ((string)f!["feedback_content"]).StartsWith("Labels print too light"));
            var image = (string)stored!["feedback_img"];
            // The leading slash is trimmed because Path.Combine returns a rooted second argument
            // alone. For example, "/a/b.png" becomes "a/b.png" under the files folder.
            Assert.True(File.Exists(Path.Combine(_server.DataDir, "files", image.TrimStart('/'))), image);
        }
    }
}
