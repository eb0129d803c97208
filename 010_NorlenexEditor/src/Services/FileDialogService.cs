/*
 * Wraps the Avalonia storage provider to show open-file, save-file and folder pickers from one
 * shared instance. Initialize stores the visual whose top-level window hosts the dialogs, and it
 * must run before any picker call. Each picker method looks up that top level again at call time.
 * When no top level is found, the open picker returns an empty list, and the save and folder
 * pickers return null. A start location is turned into a storage folder, and the directory is
 * created on disk first if it is missing; an empty filter list is replaced by the all-files type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace norlenex.Editor.Services;

public class FileDialogService : IFileDialogService
{
    private static FileDialogService? _instance;
    private Visual? _owner;

    /// <summary>
    /// Created on first access; every caller shares the same owner set through Initialize.
    /// </summary>
    public static FileDialogService Instance => _instance ??= new FileDialogService();

    public void Initialize(Visual visual)
    {
        _owner = visual;
    }
    
    public Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple, params FilePickerFileType[] filters)
    {
        // Passes no start location, so the picker opens wherever the platform chooses.
        return OpenFilesAsync(title,allowMultiple,null, filters);
    }

    public async Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple,string? suggestedStartLocation, params FilePickerFileType[] filters)
    {
        var toplevel= TopLevel.GetTopLevel(_owner);
        if (toplevel == null)
            return new List<IStorageFile>();
        
        IStorageFolder suggestedStartFolder = null;
        if (!string.IsNullOrEmpty(suggestedStartLocation))
        {
            string? directoryPath = suggestedStartLocation;
            // A path to an existing file is narrowed to its folder, so "C:\docs\a.txt" becomes
            // "C:\docs"; any other path is taken as a folder.
            if (File.Exists(directoryPath))
            {
                directoryPath=Path.GetDirectoryName(directoryPath);
            }
            if(!string.IsNullOrEmpty(directoryPath))
            {
                if (!Directory.Exists(directoryPath))
                {
                    // A missing folder is created so the storage provider can resolve it; if
                    // resolution still yields null, the picker opens with no suggested location.
                    Directory.CreateDirectory(directoryPath);
                }
                suggestedStartFolder =await toplevel.StorageProvider.TryGetFolderFromPathAsync(directoryPath);
            }
        }

        var options = new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = allowMultiple,
            FileTypeFilter = filters.Length > 0 ? filters : new[] { FilePickerFileTypes.All },
            SuggestedStartLocation = suggestedStartFolder
        };
        return await toplevel.StorageProvider.OpenFilePickerAsync(options);
    }

    public Task<IStorageFile?> SaveFileAsync(string title, string defaultFileName, params FilePickerFileType[] filters)
    {
        return SaveFileAsync(title, defaultFileName, null, filters);
    }

    public async Task<IStorageFile?> SaveFileAsync(string title, string defaultFileName, string? suggestedStartLocation, params FilePickerFileType[] filters)
    {
        var toplevel= TopLevel.GetTopLevel(_owner);
        if (toplevel == null)
            return null;
        
        IStorageFolder? suggestedStartFolder = null;
        if (!string.IsNullOrEmpty(suggestedStartLocation))
        {
            // Unlike the open picker, this location is always taken as a folder name and created
            // when missing.
            if (!Directory.Exists(suggestedStartLocation))
            {
                Directory.CreateDirectory(suggestedStartLocation);
            }
            suggestedStartFolder = await toplevel.StorageProvider.TryGetFolderFromPathAsync(suggestedStartLocation);
        }
        var options = new FilePickerSaveOptions
        {
            Title = title,
            DefaultExtension = filters.FirstOrDefault()?.Patterns?.FirstOrDefault()?.TrimStart(new[] { '*', '.' }),
            FileTypeChoices = filters.Length > 0 ? filters : new[] { FilePickerFileTypes.All },
            SuggestedFileName = defaultFileName,
            SuggestedStartLocation = suggestedStartFolder
        };

        return await toplevel.StorageProvider.SaveFilePickerAsync(options);
    }

    /// <summary>
    /// Select Folder Selector
    /// </summary>
    /// <param name="title">dialog title</param>
    /// <param name="defaultFolder">Default Directory</param>
    /// <returns>Selected folder path (null if canceled)</returns>
    public async Task<IStorageFolder?> SelectFolderAsync(string title, string? defaultFolder = null)
    {
        var toplevel= TopLevel.GetTopLevel(_owner);
        if (toplevel == null)
            return null;
        
        // Set Default Directory
        if (string.IsNullOrEmpty(defaultFolder))
        {
            // A null or empty default falls back to the user's Documents folder.
            defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        var startLocation = await toplevel.StorageProvider.TryGetFolderFromPathAsync(defaultFolder);
        var options = new FolderPickerOpenOptions()
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = startLocation
        };
        
        var result = await toplevel.StorageProvider.OpenFolderPickerAsync(options);
        // With AllowMultiple off, the result holds at most one folder; the empty list from a
        // cancelled dialog gives null.
        return result.FirstOrDefault();
    }
}
