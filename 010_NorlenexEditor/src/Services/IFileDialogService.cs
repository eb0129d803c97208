/*
 * Declares the editor's open, save and folder pickers as asynchronous calls; Initialize gives them
 * their owning visual.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform.Storage;

namespace norlenex.Editor.Services;

/// <summary>
/// The file and folder pickers, owned by the visual given to Initialize (the main window).
/// </summary>
public interface IFileDialogService
{
    void Initialize(Visual visual);

    /// <summary>
    /// allowMultiple decides whether the returned list may hold more than one file.
    /// </summary>
    Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple, params FilePickerFileType[] filters);

    Task<IReadOnlyList<IStorageFile>> OpenFilesAsync(string title, bool allowMultiple, string? suggestedStartLocation, params FilePickerFileType[] filters);

    /// <summary>
    /// A null result means nothing was picked, and SaveAsync then returns false.
    /// </summary>
    Task<IStorageFile?> SaveFileAsync(string title, string defaultFileName, params FilePickerFileType[] filters);

    Task<IStorageFile?> SaveFileAsync(string title, string defaultFileName, string? suggestedStartLocation, params FilePickerFileType[] filters);

    Task<IStorageFolder?> SelectFolderAsync(string title, string? defaultFolder = null);
}
