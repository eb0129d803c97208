/*
 * Plain data holder: three string fields and an integer code.
 */
namespace norlenex.Editor.Models;


public class Region
{
    public string en { get; set; }
    public string zh { get; set; }
    public string locale { get; set; }
    public int code { get; set; }
}
