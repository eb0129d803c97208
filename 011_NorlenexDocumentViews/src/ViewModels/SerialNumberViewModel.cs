/*
 * Presents a serial-number element whose displayed text is computed for each page from a prefix, a
 * start and end value, a step interval, a format and a suffix. Text is never stored: each read
 * calls GetSerialValue with the parent document's current page index, so one element shows a
 * different number or letter on each page. The range setters check input with IsValidNumber and
 * IsBigger, and the Format setter resets the range when the kind of value changes. Each
 * text-affecting setter raises Text's change notification, and all of them except Interval resize
 * the element through OnTextChanged.
 */
using Avalonia;

using Norlenex.Document.Views.Elements;

using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.Elements;

namespace Norlenex.Document.Views.ViewModels;

public class SerialNumberViewModel : TextElementViewModel
{
    public SerialNumberViewModel(Norlenex.Document.Views.Elements.SerialNumber serialNumber,DocumentViewModel parent):base(serialNumber,parent)
    {
        // The hiding Model property is assigned only after the base constructor has run; until
        // then GetSerialValue and GetCurrentValues see a null Model and return null.
        Model= serialNumber;

        SaveCurrentValues();
        IsInputMethodEnabled = false;

        // Height is only fitted when there is text and a positive width to lay it out in.
        if (!string.IsNullOrEmpty(Text) && Width > 0)
        {
            AutoHeight();
        }

    }

    public new Norlenex.Document.Views.Elements.SerialNumber Model { get; protected set; }

    public string Prefix
    {
        get { return Model.Prefix; }
        set
        {
            if (Model.Prefix != value)
            {
                Model.Prefix = value;
                OnPropertyChanged(nameof(Prefix));
                OnPropertyChanged(nameof(Text));

                OnTextChanged();
            }
        }
    }

    public string Suffix
    {
        get { return Model.Suffix; }
        set
        {
            if (Model.Suffix != value)
            {
                Model.Suffix = value;
                OnPropertyChanged(nameof(Suffix));
                OnPropertyChanged(nameof(Text));

                OnTextChanged();
            }
        }
    }

    /// <summary>
    /// Number formats compare parsed integers, and an unparsable value counts as 0, so "10" beats
    /// "9". Letter formats compare the upper-cased first characters, so "b" beats "A". In letter
    /// formats an empty value on either side returns false.
    /// </summary>
    protected bool IsBigger(string value1, string value2)
    {
        if (IsNumberFormat(Format))
        {
            int interval = 0;
            int.TryParse(value1, out interval);
            int inc = 0;
            int.TryParse(value2, out inc);

            return interval > inc;
        }
        else
        {
            if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(value2))
                return false;
            return value1.ToUpper().First() > value2.ToUpper().First();
        }
    }

    public string StartNumber
    {
        get { return Model.StartNumber; }
        // A value equal to the current one, an invalid value, or one above EndNumber is ignored
        // without notice. To move the whole range upward, set EndNumber before StartNumber.
        set
        {
            if (Model.StartNumber != value && IsValidNumber(value))
            {
                if (IsBigger(value, EndNumber))
                    return;

                Model.StartNumber = value;
                OnPropertyChanged(nameof(StartNumber));
                OnPropertyChanged(nameof(Text));

                OnTextChanged();
            }
        }
    }

    public string EndNumber
    {
        get { return Model.EndNumber; }
        // A value below StartNumber is rejected, so lowering the range needs StartNumber set
        // first.
        set
        {
            if (Model.EndNumber != value && IsValidNumber(value))
            {
                if (IsBigger(StartNumber, value))
                    return;

                Model.EndNumber = value;
                OnPropertyChanged(nameof(EndNumber));
                OnPropertyChanged(nameof(Text));

                OnTextChanged();
            }
        }
    }



    /// <summary>
    /// AutoWidth runs before AutoHeight, so the height is recomputed after the width has been
    /// updated.
    /// </summary>
    protected override void OnTextChanged()
    {
        AutoWidth();
        AutoHeight();
    }

    /// <summary>
    /// A serial number is never width-based: it takes the width of its text on one line.
    /// </summary>
    protected override void AutoWidth()
    {
        if (CanUpdateWidth)
            Width = GetTextActualWidth(Text);
        else
            base.AutoWidth();
    }
    /// <summary>
    /// Number formats accept integers from 0 to 999. Letter formats accept an empty value or a
    /// single ASCII letter of either case; "ab" and "1" are rejected.
    /// </summary>
    protected bool IsValidNumber(string value)
    {
        if (IsNumberFormat(Format))
        {
            int interval = 0;
            if(int.TryParse(value,out interval) && interval >= 0 && interval <= 999)
            {
                return true;
            }
            return false;
        }
        else
        {
            if (string.IsNullOrEmpty(value)) return true;
            if (value.Length > 1) return false;
            if (value[0] >= 'a' && value[0] <= 'z') return true;
            if (value[0] >= 'A' && value[0] <= 'Z') return true;
            return false; 
        }
    }

    public  int Interval 
    {
        // Stored values of 0 or less read as 1, which keeps the divisions in PageCount and the
        // steps in GetSerialValue non-zero.
        get { return Math.Max(1,Model.Interval); }
        set 
        {
            if (Model.Interval != value)
            {
                Model.Interval = value;
                OnPropertyChanged(nameof(Interval));
                OnPropertyChanged(nameof(Text));

            }
        }
    }

    /// <summary>
    /// Every instance returns the same static list of the five formats.
    /// </summary>
    public List<SerialNumberFormat> Formats { get { return _formats; } }

    private bool IsNumberFormat(SerialNumberFormat format)
    {
        return format == SerialNumberFormat.Number ||
            format == SerialNumberFormat.FixedDigits_2
            || format == SerialNumberFormat.FixedDigits_3;
    }

    public SerialNumberFormat Format
    {
        get { return Model.Format; }
        set
        {
            if (Model.Format != value)
            {
                var lastFmt = Model.Format;

                Model.Format = value;

                // The range is reset whenever the value kind changes between numbers and letters,
                // and on any switch into a letter format. Moving among Number, FixedDigits_2 and
                // FixedDigits_3 keeps the current range. The model is written directly, bypassing
                // the validating setters.
                if (IsNumberFormat(lastFmt) != IsNumberFormat(value) || !IsNumberFormat(value))
                {
                    if (IsNumberFormat(value))
                    {
                        Model.StartNumber = "1";
                        Model.EndNumber = "3";
                        OnPropertyChanged(nameof(StartNumber));
                        OnPropertyChanged(nameof(EndNumber));

                    }
                    else
                    {
                        Model.StartNumber = "a";
                        Model.EndNumber = "c";
                        if (value == SerialNumberFormat.UpperCaseLetter)
                        {
                            Model.StartNumber = Model.StartNumber.ToUpper();
                            Model.EndNumber = Model.EndNumber.ToUpper();
                        }
                        OnPropertyChanged(nameof(StartNumber));
                        OnPropertyChanged(nameof(EndNumber));

                    }
                }
                OnPropertyChanged(nameof(Format));
                OnPropertyChanged(nameof(Text));

                OnTextChanged();
            }
        }
    }

    /// <summary>
    /// Writes are discarded, because the text is always derived from the serial settings and the
    /// page index.
    /// </summary>
    public override string Text { get => GetSerialValue(Parent.ActualPageIndex); set {  } }

    /// <summary>
    /// Counts the values in the range, stepped by Interval: ceil((|end − start| + 1) / Interval).
    /// For example, 1 to 10 with interval 3 gives ceil(10 / 3) = 4, and "a" to "c" gives 3.
    /// </summary>
    public int PageCount {
        get
        {
            if (Format == SerialNumberFormat.LowerCaseLetter || Format == SerialNumberFormat.UpperCaseLetter)
            {
                var start=StartNumber.ToUpper().First();
                var end=Convert.ToDouble(Math.Abs(EndNumber.ToUpper().First()-start)+1);
                var inc=Convert.ToDouble(Interval);
                return Convert.ToInt16(Math.Ceiling(end/inc));
            }
            else
            {
                int start = 0;
                int.TryParse(StartNumber, out start);
                int end = 0;
                int.TryParse(EndNumber, out end);

                var sn = Convert.ToDouble(Math.Abs(end - start) + 1);
                var inc = Convert.ToDouble(Interval);
                return Convert.ToInt16(Math.Ceiling(sn / inc));

            }
        } 
    }
    protected string GetSerialValue(int pageIndex)
    {
        if (Model == null) return null;

        // A blank start or end yields the prefix and suffix separated by a space.
        if (string.IsNullOrWhiteSpace(StartNumber)|| string.IsNullOrWhiteSpace(EndNumber))
            return $"{Prefix} {Suffix}";

        if (Format == SerialNumberFormat.LowerCaseLetter || Format == SerialNumberFormat.UpperCaseLetter)
        {
            var start = StartNumber.ToUpper().First();
            var end = EndNumber.ToUpper().First();
            // Direction is chosen from the upper-cased first letters, but the step starts from
            // StartNumber's original character, so case is kept. For example, "a" with interval 2
            // on page index 1 gives "c". EndNumber only picks the direction and does not cap the
            // value.
            if (end < start)
            {
                var step = (char)(StartNumber.First() - pageIndex * Interval);
                return $"{Prefix}{step}{Suffix}";
            }
            else
            {
                var step = (char)(StartNumber.First() + pageIndex*Interval);
                return $"{Prefix}{step}{Suffix}";
            }
        }
        else
        {
            int startV = 0;
            int.TryParse(StartNumber, out startV);
            int endV = 0;
            int.TryParse(EndNumber, out endV);

            string value ;
            // When the end is below the start, the values count down. For example, start 1 with
            // interval 2 on page index 3 gives 7 when ascending.
            if (endV < startV) value=(startV - pageIndex*Interval) .ToString();
            else value = (startV + pageIndex*Interval) .ToString();

            if (Format == SerialNumberFormat.FixedDigits_2)
            {
                if (value.Length < 2) value = "0" + value;
            }
            if (Format == SerialNumberFormat.FixedDigits_3)
            {
                // For FixedDigits_3, "7" becomes "007" and "42" becomes "042". For FixedDigits_2,
                // "7" becomes "07".
                if (value.Length < 2) value = "00" + value;
                if (value.Length < 3) value = "0" + value;
            }

            return Prefix + value + Suffix;
        }
    }

    public override Dictionary<string,object> GetCurrentValues()
    {
        if (Model == null)
            return null;
        // Extends the base snapshot with the serial settings. Interval is recorded through its
        // getter, so a stored value below 1 is saved as 1.
        var values = base.GetCurrentValues();
        values["Prefix"] = Prefix;
        values["Suffix"] = Suffix;
        values["StartNumber"] = StartNumber;
        values["EndNumber"] = EndNumber;
        values["Interval"] = Interval;
        values["Format"] = Format;
        return values;
    }


    private static List<SerialNumberFormat> _formats = new List<SerialNumberFormat>()
    {
        SerialNumberFormat.Number ,
        SerialNumberFormat.FixedDigits_2,
        SerialNumberFormat.FixedDigits_3,
        SerialNumberFormat.LowerCaseLetter,
        SerialNumberFormat.UpperCaseLetter
    };

}
