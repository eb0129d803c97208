/*
 * Pairs a directory path with a list of file entries; neither is initialized.
 */
using System.Collections.Generic;
namespace norlenex.Editor.Models;

public class LocalFilesSetting
{
    public string Directory { get; set; }
    public List<FileInfo> Files { get; set; }
}
