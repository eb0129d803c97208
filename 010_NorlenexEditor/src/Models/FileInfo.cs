/*
 * Holds one file entry: path, access time as text, icon and preview paths, and size.
 */
namespace norlenex.Editor.Models;

public class FileInfo
{
    public string FilePath { get; set; }
    public string LastAccessTime { get; set; }
    public string IconPath { get; set; }
    public string PreviewImagePath { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
