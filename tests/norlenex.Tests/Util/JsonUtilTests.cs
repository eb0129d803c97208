/*
 * Round-trips a settings class through JsonUtil and checks three things: null properties are left
 * out on save, missing or null values keep the class's initial values on read, and broken or
 * missing files read as null.
 */
using System.Collections.Generic;
using System.IO;
using norlenex.Util;
using Xunit;

namespace norlenex.Tests.Util
{
    // Settings, login info and local label lists are kept as JSON files through JsonUtil.
    public class JsonUtilTests
    {
        public class LocalSettings
        {
            public string PrinterName { get; set; } = "default";
            public int Copies { get; set; }
            public List<string> RecentFiles { get; set; }
        }

        [Fact]
        public void SaveAndRead_KeepConstructorDefaultsForNulls()
        {
            string dir = Path.Combine(Path.GetTempPath(), "jsonutil-" + System.Guid.NewGuid().ToString("N"));
            // The Data folder does not exist before Save, so Save has to create it.
            string path = Path.Combine(dir, "Data", "settings.json");
            try
            {
                JsonUtil.Save(path, new LocalSettings { PrinterName = null, Copies = 3, RecentFiles = new List<string> { "a.pl" } });

                Assert.DoesNotContain("PrinterName", File.ReadAllText(path));
                var read = JsonUtil.Read<LocalSettings>(path);
                Assert.Equal("default", read.PrinterName);
                Assert.Equal(3, read.Copies);
                Assert.Equal(new[] { "a.pl" }, read.RecentFiles);

                // An explicit JSON null also leaves PrinterName at "default".
                Assert.Equal("default", JsonUtil.Deserialize<LocalSettings>("{\"PrinterName\":null}").PrinterName);

                File.WriteAllText(path, "{ broken");
                Assert.Null(JsonUtil.Read<LocalSettings>(path));
                Assert.Null(JsonUtil.Read<LocalSettings>(Path.Combine(dir, "missing.json")));
            }
            finally
            {
                // The whole random folder is removed whether or not an assertion failed.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
