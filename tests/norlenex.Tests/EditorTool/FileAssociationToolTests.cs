/*
 * Runs the built NorlenexEditorTool under Mono with MONO_REGISTRY_PATH pointed at a temporary
 * directory, then reads what it registered from the values.xml files Mono keeps under ClassesRoot.
 * Each test instance gets its own empty registry directory, which Dispose deletes with everything
 * in it. ToolPath finds the tool by walking up to the solution root and reusing the test's build
 * configuration name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace norlenex.Tests.EditorTool
{
    // 026 NorlenexEditorTool registers the label file class through RegEditUtil; it runs under
    // Mono, whose registry keeps ClassesRoot as files under MONO_REGISTRY_PATH.
    public class FileAssociationToolTests : IDisposable
    {
        private readonly string _registry = Directory.CreateTempSubdirectory("mono-registry").FullName;

        public void Dispose() => Directory.Delete(_registry, true);

        private static string ToolPath()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The test runs from tests/norlenex.Tests/bin/<Configuration>/net10.0.
            string configuration = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "norlenex.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "026_NorlenexEditorTool", "bin", configuration, "net48", "NorlenexEditorTool.exe");
        }

        private void Run(string tool, params string[] args)
        {
            var start = new ProcessStartInfo("mono") { UseShellExecute = false, RedirectStandardOutput = true };
            start.ArgumentList.Add(tool);
            foreach (var arg in args) start.ArgumentList.Add(arg);
            // Only the child's environment is set, so the tool writes into this test's registry
            // directory.
            start.Environment["MONO_REGISTRY_PATH"] = _registry;
            using var process = Process.Start(start);
            // Output is read to the end before waiting, so a full pipe cannot hold the tool up;
            // any output at all fails the test and becomes the message.
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the tool did not end");
            Assert.True(output.Length == 0, output);
        }

        private string Value(string key)
        {
            var file = Path.Combine(_registry, "ClassesRoot", key, "values.xml");
            // The key's unnamed value is read; Single fails the test if the key has none or
            // several.
            return XDocument.Load(file).Root.Elements("value").Single(v => (string)v.Attribute("name") == "").Value;
        }

        [Fact]
        public void RegistersLabelClass_UpdatesIt_AndUsesDefaultsWithFewerArguments()
        {
            string tool = ToolPath();
            Assert.True(File.Exists(tool), tool + " is built with the solution");

            Run(tool, "/opt/Norlenex Editor/NorlenexEditor.exe", "pl", "/opt/Norlenex Editor/label.ico");
            Assert.Equal("Norlenex Label", Value(".pl"));
            Assert.Equal("\"/opt/Norlenex Editor/NorlenexEditor.exe\" \"%1\"", Value(".pl/shell/open/command"));
            Assert.Equal("/opt/Norlenex Editor/label.ico", Value(".pl/defaulticon"));

            // Another editor and no icon: the command changes and the icon beside the editor is used.
            Run(tool, "\"/usr/local/editor/NorlenexEditor.exe\"", "pl", "");
            Assert.Equal("\"/usr/local/editor/NorlenexEditor.exe\" \"%1\"", Value(".pl/shell/open/command"));
            Assert.Equal("/usr/local/editor/Logo.ico", Value(".pl/defaulticon"));

            // Fewer than three arguments are ignored: the editor beside the tool gets class pl.
            Run(tool, "/elsewhere/Other.exe", "lbl");
            // With too few arguments the expected command and icon sit in the tool's own
            // directory.
            string dir = Path.GetDirectoryName(tool);
            Assert.Equal($"\"{Path.Combine(dir, "NorlenexEditor.exe")}\" \"%1\"", Value(".pl/shell/open/command"));
            Assert.Equal(Path.Combine(dir, "Logo.ico"), Value(".pl/defaulticon"));
            Assert.False(Directory.Exists(Path.Combine(_registry, "ClassesRoot", ".lbl")));
        }
    }
}
