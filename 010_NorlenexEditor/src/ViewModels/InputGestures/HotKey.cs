/*
 * Describes one keyboard shortcut for display: a resource key for its name, an optional Avalonia
 * KeyGesture, an optional command, and a switch that replaces the gesture text with fixed custom
 * text. The gesture text is worked out on each read. GestrueKeyString produces it, GestrueKeys
 * splits it on '+', and GestrueKeysWithDelimiter puts the '+' separators back as their own
 * entries. Null travels down this chain: when there is no text, both lists are null rather than
 * empty.
 */
using Avalonia.Controls.Converters;
using Avalonia.Input;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace norlenex.Editor.ViewModels.InputGestures;

public class HotKey
{
    public const string MODIFIERS_DELIMITER = "+";
    public const string DISPLAYSTRING_SEPARATOR = ",";

    public string? NameResourceKey { get; set; }
    public KeyGesture? InputGesture { get; set; }

    public ICommand? Command { get; set; }


    /// <summary>
    /// Looked up through ResourceUtil on every read, so the value follows whatever the resources
    /// return at that moment. It is null only when no resource key is set.
    /// </summary>
    public string? Name
    {
        get
        {
            if (NameResourceKey == null)
            {
                return null;
            }

            return ResourceUtil.GetString(NameResourceKey);
        }
    }

    /// <summary>
    /// The custom text takes priority even when it is null and a gesture exists. Otherwise the
    /// gesture goes through Avalonia's platform converter, and only the part before the first ','
    /// is kept, so "A+B,C" becomes "A+B". Blank converter output becomes an empty string, not null.
    /// </summary>
    public string? GestrueKeyString
    {
        get
        {
            if (IsUseCustomGestrueKeyString)
            {
                return CustomGestrueKeyString;
            }

            if (InputGesture == null)
            {
                return null;
            }

            if (InputGesture is not null)
            {
                var display = PlatformKeyGestureConverter.ToPlatformString(InputGesture);
                if (string.IsNullOrWhiteSpace(display))
                {
                    return string.Empty;
                }
                else
                {
                    int i = display.IndexOf(DISPLAYSTRING_SEPARATOR);
                    if (i >= 0)
                    {
                        return display.Substring(0, i);
                    }
                    else
                    {
                        return display;
                    }
                }

            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Splits the display text on '+' and drops empty pieces, so "Ctrl+Shift+S" gives ["Ctrl",
    /// "Shift", "S"]. Null text gives null, and blank text gives an empty list.
    /// </summary>
    public List<string>? GestrueKeys
    {
        get
        {
            var result = new List<string>();
            var gestrueKeyString = GestrueKeyString;
            if (gestrueKeyString == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(gestrueKeyString))
            {
                return result;
            }
            else
            {
                return gestrueKeyString
                    .Split(MODIFIERS_DELIMITER.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                    .ToList<string>();
            }

        }
    }

    /// <summary>
    /// Puts a '+' entry between neighbouring keys: ["Ctrl", "S"] becomes ["Ctrl", "+", "S"]. A
    /// single key gets no separator.
    /// </summary>
    public List<string>? GestrueKeysWithDelimiter
    {
        get
        {
            var gestrueKeys = GestrueKeys;
            if (gestrueKeys == null)
            {
                return null;
            }

            List<string> result = new List<string>();
            foreach (var key in gestrueKeys)
            {
                if (result.Count > 0)
                {
                    result.Add($"{MODIFIERS_DELIMITER}");
                }

                result.Add(key);
            }

            return result;
        }
    }

    public bool IsUseCustomGestrueKeyString { get; set; }
    public string? CustomGestrueKeyString { get; set; }
}
