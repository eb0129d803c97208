/*
 * Prints a label one colour at a time. It collects the distinct printable colours used by the
 * label's elements, lets the user pick the order, and gives the print task the next colour to
 * print on each request. The print task calls GetPrintColor to take the first colour not yet
 * printed, selects it and marks it as printing. A ColorPrinted event marks it printed, and both
 * page progress and completion reset every colour, so each page runs through the whole set again.
 * Colours are mapped to a ColorType by GetColorInfo and back to a print colour by
 * GetPrintColor(ColorInfo).
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.ViewModels;
using norlenex.Print;
using norlenex.Print.MutilColorPrint;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace norlenex.Editor.ViewModels;

public class MutilColorPrintViewModel : PrintLabelViewModel
{
    public MutilColorPrintViewModel(LabelViewModel label) : base(label)
    {
        ColorInfos = new ObservableCollection<ColorInfoViewModel>();
        InitializeColorInfos();
    }

    public override PrintItem GetPrintItem()
    {
        var item = base.GetPrintItem();
        // The print item gets the models in their current list order, which the SelectedColor
        // setter rearranges.
        item.ColorInfos = ColorInfos.Select(c => c.Model).ToList();
        return item;
    }

    public ObservableCollection<ColorInfoViewModel> ColorInfos { get; private set; }
    

    protected virtual void InitializeColorInfos()
    {
        // The dictionary removes duplicates by exact colour value, so each colour is listed once,
        // in the order it first appears in a printed element.
        Dictionary<Color,ColorInfoViewModel> dic = new Dictionary<Color, ColorInfoViewModel>();
        foreach (var element in Elements)
        {
            if (element.IsPrint)
            {
                var colors = element.GetColors();
                foreach (var color in colors)
                {
                    if (!dic.ContainsKey(color))
                    {
                        var colorInfo = GetColorInfo(color);
                        // A null result, which a fully transparent colour gives, leaves the colour
                        // out entirely.
                        if (colorInfo != null)
                        {                        
                            var c = new ColorInfoViewModel(colorInfo);
                            dic[color] = c;
                            ColorInfos.Add(c);  
                        }
                    }
                }
            }
        }
       
        SelectedColor = ColorInfos.FirstOrDefault();
    }

    private ColorInfoViewModel? _selectedColor;

    public ColorInfoViewModel? SelectedColor 
    {
        get => _selectedColor; 
        set 
        {
            if (_selectedColor != value)
            {
                // The previous selection stops showing as printing before the new one is taken.
                if (_selectedColor != null)
                {
                    _selectedColor.IsPrinting = false;
                }
                _selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
                if (value != null)
                {
                    // The chosen colour is moved into the slot of the first unprinted colour so
                    // that it prints next. With [A printed, B, C], choosing C finds B at 1 and
                    // moves C from 2 to 1, giving [A, C, B].
                    var c = ColorInfos.FirstOrDefault(c => !c.IsPrinted);
                    if (c != null && c != _selectedColor)
                    {
                        var cIndex = ColorInfos.IndexOf(c);
                        var selectedIndex = ColorInfos.IndexOf(_selectedColor);
                        ColorInfos.Move(selectedIndex, cIndex);
                    }
                }
            }
        }
    }

    public override bool IsMutilColorEnabled => true;

    protected override PrintTask CreatePrintTask(PrintItem printItem, int printCount)
    {
        var task = base.CreatePrintTask(printItem, printCount);
        // The handlers hook onto the task the base class built, so the base setup is kept and the
        // colour cycle is added on top.
        task.GetPrintColorHandler = GetPrintColor;
        task.ColorPrinted += PrintTask_ColorPrinted;
        task.ProgressChanged += PrintTask_ProgressChanged;
        task.StateChanged += PrintTask_StateChanged;
        return task;
    }

    private void PrintTask_StateChanged(PrintTask sender, PrintTaskState newState)
    {
        if (newState == PrintTaskState.Completed)
        {
            foreach (var color in ColorInfos)
            {
                color.IsPrinted = false;
                color.IsPrinting = false;
            }
            SelectedColor = null;
        }
    }

    /// <summary>
    /// Progress resets all colour states, so the next page asks for colours from the start of the
    /// list again.
    /// </summary>
    private void PrintTask_ProgressChanged(PrintTask sender, int printedPageCount)
    {
        foreach (var color in ColorInfos)
        {
            color.IsPrinted = false;
            color.IsPrinting = false;
        }
        SelectedColor = null;
    }

    /// <summary>
    /// The event's colour is not checked. Whatever is selected at that moment is what gets marked
    /// printed.
    /// </summary>
    private void PrintTask_ColorPrinted(PrintTask sender, Color color)
    {
        if (SelectedColor == null)
            return;
        SelectedColor.IsPrinted = true;
        SelectedColor.IsPrinting = false;
    }

    /// <summary>
    /// Returns null once every colour is printed. Selecting the colour here also moves it into
    /// first unprinted place, which it already holds.
    /// </summary>
    protected virtual Color? GetPrintColor()
    {
        var color = ColorInfos.FirstOrDefault(c => !c.IsPrinted);
        if (color == null)
            return null;
        SelectedColor = color;
        color.IsPrinting = true;
        return GetPrintColor(color.Model);
    }

    /// <summary>
    /// Fixed colours match the codes GetColorInfo maps back to the same type, for example
    /// Blue as 30,144,255. Custom keeps its own ARGB, and unknown types print black.
    /// </summary>
    protected virtual Color GetPrintColor(ColorInfo colorInfo)
    {
        Color color;
        switch (colorInfo.ColorType)
        {
            // ColorType.Green prints as Avalonia's Colors.Green, ff008000, even when the label
            // used lime ff00ff00, since GetColorInfo maps both to Green.
            case ColorType.Black:
                color = Colors.Black;
                break;
            case ColorType.White:
                color = Colors.White;
                break;
            case ColorType.Red:
                color = Colors.Red;
                break;
            case ColorType.Green:
                color = Colors.Green;
                break;
            case ColorType.Blue:
                color = Color.FromArgb(255, 30, 144, 255);
                break;
            case ColorType.Yellow:
                color = Colors.Yellow;
                break;
            case ColorType.Custom:
                color = Color.FromArgb(colorInfo.ColorValue.A, colorInfo.ColorValue.R, colorInfo.ColorValue.G, colorInfo.ColorValue.B);
                break;
            default:
                color = Colors.Black;
                break;
        }
        return color;
    }


    public virtual ColorInfo? GetColorInfo(Color color)
    {
        ColorInfo? colorInfo = null;
        // Colours are compared as eight lowercase hex digits aarrggbb (Avalonia's ToString gives
        // a known colour's name instead). Alpha 00, fully transparent, returns null so it is
        // never printed. Only exact opaque codes get named types, and everything else is Custom.
        string c = color.ToUInt32().ToString("x8");
        if (c.Length >= 8 && c.StartsWith("00"))
        {
            return null;
        }
        // 如果是颜色编码，则转换为枚举
        switch (c)
        {
            case "ff000000":
                colorInfo = new ColorInfo("", ColorType.Black,color);
                break;
            case "ffffffff":
                colorInfo = new ColorInfo("", ColorType.White, color);
                break;
            case "ffff0000":
                colorInfo = new ColorInfo("", ColorType.Red, color);
                break;
            case "ff00ff00":
                colorInfo = new ColorInfo("", ColorType.Green, color);
                break;
            // Avalonia's Colors.Green is ff008000, so a green picked from the named colours and a
            // pure lime ff00ff00 both become Green.
            case "ff008000":
                colorInfo = new ColorInfo("", ColorType.Green, color);
                break;
            case "ffffff00":
                colorInfo = new ColorInfo("", ColorType.Yellow, color);
                break;
            case "ff1e90ff":
                 colorInfo = new ColorInfo("", ColorType.Blue, color);
                break;
            default:
                colorInfo = new ColorInfo("", ColorType.Custom, color);
                break;
        }
        return colorInfo;
    }
}
