/*
 * Wraps Avalonia's StorageProvider file picker for opening files. ShowOpenFileDialog takes a
 * WPF-style filter string, turns it into picker file types through ParseWpfFilter, and returns
 * paths as one string. OpenFilesAsync takes label and extension pairs and returns the picked
 * storage files; OpenSingleFileAsync runs it with single selection and returns the first pick.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace norlenex.util
{
    public class FileDialogService
    {
        public static async Task<string> ShowOpenFileDialog(Window owner, string title = "打开文件", string filter = "所有文件 (*.*)|*.*",
            string initialDirectory = null, bool multiSelect = false)
        {
            var storageProvider = owner.StorageProvider;
            IStorageFolder suggestedStartLocation = null;
            // Without a directory the picker chooses its own start location.
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                suggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(initialDirectory);
            }
            var openOptions = new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = multiSelect,
                FileTypeFilter = ParseWpfFilter(filter),
                SuggestedStartLocation = suggestedStartLocation
            };
            var result = await storageProvider.OpenFilePickerAsync(openOptions);
            if (result != null && result.Count > 0)
            {
                // Files without a local path fall back to their bare name.
                var paths = result.Select(f => f.TryGetLocalPath() ?? f.Name).ToArray();
                // Multiple picks are joined with '|', so two files give "a.txt|b.txt"; single mode
                // returns the first path. Picking nothing returns null.
                return multiSelect ? string.Join("|", paths) : paths[0];
            }
            return null;
        }

        public static async Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(TopLevel topLevel, string title = "选择文件", bool allowMultiple = true,
            params (string Name, string[] Extensions)[] fileTypes)
        {
            var filePickerFileTypes = new List<FilePickerFileType>();

            // With no file types the picker gets one "all files" entry.
            if (fileTypes.Length == 0)
            {
                // 添加默认的所有文件类型
                filePickerFileTypes.Add(new FilePickerFileType("所有文件") { Patterns = new[] { "*.*" } });
            }
            else
            {
                foreach (var fileType in fileTypes)
                {
                    string fileLabel = fileType.Name;
                    // Extensions are given without a dot: "png" becomes "*.png" and "*" becomes
                    // "*.*".
                    string[] patterns = fileType.Extensions.Select(ext =>
                        ext == "*" ? "*.*" : $"*.{ext}"
                    ).ToArray();

                    filePickerFileTypes.Add(new FilePickerFileType(fileLabel) { Patterns = patterns });
                }
            }
            var options = new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = allowMultiple,
                FileTypeFilter = filePickerFileTypes
            };

            return await topLevel.StorageProvider.OpenFilePickerAsync(options);
        }

        /// <summary>
        /// 打开单个文件对话框
        /// </summary>
        public static async Task<IStorageFile> OpenSingleFileAsync(TopLevel topLevel, string title = "选择文件",
            params (string Name, string[] Extensions)[] fileTypes)
        {
            var files = await OpenFilesAsync(topLevel, title, false, fileTypes);
            // FirstOrDefault yields null when nothing was picked.
            return files.FirstOrDefault();
        }


        private static List<FilePickerFileType> ParseWpfFilter(string wpfFilter)
        {
            var fileTypes = new List<FilePickerFileType>();

            // The filter alternates labels and pattern lists split on '|', and each list is split
            // on ';'. Example: "Images|*.png;.jpg;bmp|All|*" gives Images with *.png, *.jpg and
            // *.bmp, and All with *.*.
            string[] filterParts = wpfFilter.Split('|');
            for (int i = 0; i < filterParts.Length; i += 2)
            {
                // A trailing label with no pattern list is dropped.
                if (i + 1 < filterParts.Length)
                {
                    string name = filterParts[i];
                    var patterns = new List<string>();
                    foreach (string ext in filterParts[i + 1].Split(';'))
                    {
                        string trimmedExt = ext.Trim();
                        if (string.IsNullOrEmpty(trimmedExt))
                            continue;
                        if (trimmedExt == "*.*" || trimmedExt == "*")
                        {
                            patterns.Add("*.*");
                        }
                        else if (trimmedExt.StartsWith("*."))
                        {
                            patterns.Add(trimmedExt);
                        }
                        else if (trimmedExt.StartsWith("."))
                        {
                            patterns.Add("*" + trimmedExt);
                        }
                        else
                        {
                            patterns.Add("*." + trimmedExt);
                        }
                    }
                    // A label whose pattern list is blank still matches all files.
                    if (patterns.Count == 0)
                    {
                        patterns.Add("*.*");
                    }
                    fileTypes.Add(new FilePickerFileType(name) { Patterns = patterns });
                }
            }
            // When nothing could be parsed, for example from an empty filter, one "all files" type
            // is used.
            if (fileTypes.Count == 0)
            {
                fileTypes.Add(new FilePickerFileType("所有文件") { Patterns = new[] { "*.*" } });
            }
            return fileTypes;
        }
    }
}
