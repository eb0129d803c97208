/*
 * Base for text-bearing elements: text, font, alignment, style flags, character and line spacing,
 * direction, a column-header flag and an Id string.
 */
using Avalonia.Layout;
using System;
using norlenex.Util;
using Avalonia.Media;

namespace Norlenex.Document.Views.Elements;

public class TextElement : DocumentElement
{
    /// <summary>
    /// Defaults are font size 12, an empty FontFamily string and top vertical alignment. Text stays
    /// null and both spacings stay zero until set.
    /// </summary>
    public TextElement()
    {
        FontSize = 12d;
        FontFamily = string.Empty;
        VerticalAlignment = VerticalAlignment.Top;
        Id = new Guid().ToString();
    }
    public string Text { get; set; }
    public double FontSize { get; set; }
    public string FontFamily { get; set; }
    public TextAlignment TextAlignment { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; }
    public bool IsItalics { get; set; }
    public bool IsUnderline { get; set; }
    public bool IsBold { get; set; }
    public bool IsStrikethrough { get; set; }
    public double CharacterSpacing { get; set; }
    public double LineSpacing { get; set; }
    public bool IsFill { get; set; }
    public TextDirection TextDirection { get; set; }

    public bool IsPrintColumnHeader { get; set; }

    public string Id { get; set; }
}
