using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.ViewModels;
using Norlenex.Templates;
using Norlenex.WebApi;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Options;
using norlenex.Tests.WebApi;
using Xunit;
using static norlenex.Tests.Users.UserAccountTests;

namespace norlenex.Tests.Users
{
    /// <summary>
    /// A signed-in user's cloud templates against the stand-in server.
    /// </summary>
    [Collection("Editor app")]
    public class CloudTemplateTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public CloudTemplateTests(StandInServer server)
        {
            _server = server;
        }

        [AvaloniaFact]
        public void LabelSavedToTheCloud_IsListed_AndOpensAsANewLabelWithItsElements()
        {
            var app = App;
            SignUp(_server, "13900018001", "secret18");
            // Opened from a public template: it still names that template's preview.
            var info = new LabelInfo { Name = "Shelf label", Width = 50, Height = 30, PreviewImage = "/seed/templates/shipping.png" };
            info.Elements.Add(new TextElement { Text = "Price 4.99", Left = 2, Top = 3, Width = 30, Height = 6, FontSize = 12, FontFamily = "Arial" });

            // Save As → the cloud (what the cloud template dialog's OK does).
            new LabelViewModel(info).Save(LabelSaveType.SaveAs_Cloud);
            var templates = app.PrivateTemplateList;
            var saved = templates.Infos.Single(i => i.Name == "Shelf label");
            WaitUntil(() => !string.IsNullOrEmpty(saved.CloudGuid));
            var listed = TemplateApi.GetPrivateTemplateList(1, 10).Data.Single(t => t.template_name == "Shelf label");
            Assert.Equal(saved.CloudGuid, listed.template_id);
            // Its preview went up with it (the server's copy, not the path on this machine).
            Assert.True(File.Exists(Path.Combine(_server.DataDir, "files", listed.preview_image.TrimStart('/'))), listed.preview_image);

            // The home cloud page's entry; its local copy is gone, so opening downloads it.
            var path = templates.GetLocalDataFilePath(saved);
            File.Delete(path);
            var entry = new TemplateViewModel(templates.Owner, saved, path) { LocalGuid = saved.Guid };
            var before = app.TabItems.OfType<LabelViewModel>().ToList();
            var open = entry.OpenAsync();
            WaitUntil(() => open.IsCompleted);

            var label = Assert.Single(app.TabItems.OfType<LabelViewModel>().Except(before));
            var text = Assert.IsType<TextElement>(Assert.Single(label.Model.Elements));
            Assert.Equal("Price 4.99", text.Text);
        }

        [AvaloniaFact]
        public void CloudTemplate_IsRenamed_AndDeleted()
        {
            var app = App;
            SignUp(_server, "13900018002", "secret18");
            new LabelViewModel(new LabelInfo { Name = "Crate label", Width = 50, Height = 30 }).Save(LabelSaveType.SaveAs_Cloud);
            var templates = app.PrivateTemplateList;
            var saved = templates.Infos.Single(i => i.Name == "Crate label");
            var path = templates.GetLocalDataFilePath(saved);
            // Uploaded, and its local copy written again with the cloud id.
            WaitUntil(() => !string.IsNullOrEmpty(saved.CloudGuid) && norlenex.Util.JsonUtil.Read<Norlenex.Templates.Mobile.Template>(path)?.id == saved.CloudGuid);
            bool Listed(string name) => TemplateApi.GetPrivateTemplateList(1, 10).Data.Any(t => t.template_name == name);

            // The cloud page's entry: its name edited in place, then its menu's delete.
            var entry = new TemplateViewModel(templates.Owner, saved, path) { LocalGuid = saved.Guid };
            entry.Rename();
            entry.Name = "Crate label B";
            entry.StartRename();
            WaitUntil(() => Listed("Crate label B"));
            Assert.False(Listed("Crate label"));

            entry.Delete(false, templates);
            WaitUntil(() => !Listed("Crate label B"));
        }

        [AvaloniaFact]
        public void SharedPage_ListsThePublicTemplates_AndOneOpensAsANewLabel()
        {
            var app = App;
            // (The shared page's model looks strings up from a worker, which needs the test
            // application's styles made on the UI thread, as the program's are.)
            using var resources = new EditorResources();
            WaitUntil(() => app.PublicTemplateList.Infos.Any(i => i.Name == "Shipping label"));

            // The Home page's shared templates: the classifications that hold templates, then
            // the templates of the first ("all") entry.
            var shared = new SharedFilesViewModel();
            WaitUntil(() => shared.DisplaySelectedItems.Any(t => t.Name == "Shipping label"));
            Assert.Contains(shared.RootClassifications, c => c.classification_name == "General");

            var before = app.TabItems.OfType<LabelViewModel>().ToList();
            var open = shared.DisplaySelectedItems.First(t => t.Name == "Shipping label").OpenAsync();
            WaitUntil(() => open.IsCompleted);
            var label = Assert.Single(app.TabItems.OfType<LabelViewModel>().Except(before));
            Assert.Equal("Shipping label", label.Title?.ToString());
        }

        [AvaloniaFact]
        public void IndustryTemplateDialog_ListsTheIndustryClassifications_AndTheirTemplates()
        {
            var app = App;
            using var resources = new EditorResources();
            WaitUntil(() => app.IndustryTemplateList.Infos.Any(i => i.Name == "Cable label"));

            // 模板 → 打开行业模板: the stand-in's industry classifications (Industry → Electrical)
            // over the templates of the first ("all") entry, the back-to-top button hidden at the top.
            var dialog = new norlenex.Editor.IndustryTemplateDialog();
            dialog.Show();
            string[] Texts() => dialog.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToArray();
            WaitUntil(() => Texts().Contains("Electrical") && Texts().Contains("Cable label"));
            Assert.Contains("Industry", Texts());
            Assert.False(dialog.GetVisualDescendants().OfType<Grid>().Single(g => g.Name == "itemsScrollToTopPanel").IsVisible);
            dialog.Close();
        }
    }
}
