/*
 * Edits a bar code element: code system, text and text position are read from and written to the
 * BarCodeElement model. One detail view model per code system, built by GetDetail, supplies
 * validity and default text, and some details also supply layout. Changing CodeSystem swaps the
 * detail and can reset the text. Typed input arrives through InputText, which filters characters
 * with IsValidText and refuses text that fails. Every text change is forwarded to the detail and
 * raises Text, InputText and IsValid notifications.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models;
using Norlenex.Document.Views.Models.BarCodes;
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.BarCodes;
using Norlenex.Documents.Elements.Codes;

namespace Norlenex.Document.Views.ViewModels.Codes;

public class BarCodeViewModel : TextElementViewModel
{

    /// <summary>
    /// The order matters: Model must be assigned before GetDetail runs, because GetDetail switches
    /// on CodeSystem, which reads Model.System.
    /// </summary>
    public BarCodeViewModel(BarCodeElement element, DocumentViewModel parent) : base(element, parent)
    {
        Model = element;
        SaveCurrentValues();
        AcceptsReturn = false;
        IsInputMethodEnabled = false;
        // Detail stays null until this line, and OnTextChanged and IsValid both dereference it.
        Detail = GetDetail();
    }

    public BarCodeElement Model { get; private set; }

    /// <summary>
    /// One list is shared by all instances; it serves only as the choice list for TextPosition.
    /// </summary>
    private static List<TextPosition> _textPositions = new List<TextPosition>()
        {
            TextPosition.Bottom,
            TextPosition.None,
            TextPosition.Top
        };

    public List<TextPosition> TextPositions
    {
        get { return _textPositions; }
    }

    public TextPosition TextPosition
    {
        get { return Model.TextPosition; }
        set
        {
            if (Model.TextPosition != value)
            {
                Model.TextPosition = value;                
                OnPropertyChanged();
                // The call above records the change for undo; this one shows it.
                OnPropertyChanged(nameof(TextPosition));
                // Only details that derive from DefaultBarCodeDetailViewModel are told to redo
                // their layout when the text position moves. Any other detail is left as it is.
                if(Detail as DefaultBarCodeDetailViewModel is DefaultBarCodeDetailViewModel defaultDetail)
                {
                    defaultDetail.NotifyLayoutChanged();
                }                
            }
        }
    }

    /// <summary>
    /// The 24 selectable systems. GetDetail has a case for each of them.
    /// </summary>
    private static List<BarCodeSystem> _codeSystems = new List<BarCodeSystem>()
        {
            BarCodeSystem.Code_128,
            BarCodeSystem.Code_128A,
            BarCodeSystem.Code_128B,
            BarCodeSystem.Code_128C,
            BarCodeSystem.Code_25,
            BarCodeSystem.Code_39,
            BarCodeSystem.Code_93,
            BarCodeSystem.Codabar,
            BarCodeSystem.ITF,
            BarCodeSystem.ITF14,
            BarCodeSystem.EAN_8,
            BarCodeSystem.EAN_8_2,
            BarCodeSystem.EAN_8_5,
            BarCodeSystem.EAN_13,
            BarCodeSystem.EAN_13_2,
            BarCodeSystem.EAN_13_5,
            BarCodeSystem.EAN_128,
            BarCodeSystem.UPC_A,
            BarCodeSystem.UPC_A_2,
            BarCodeSystem.UPC_A_5,
            BarCodeSystem.UPC_E,
            BarCodeSystem.UPC_E_2,
            BarCodeSystem.UPC_E_5,
            BarCodeSystem.RSS_14,
        };

    public List<BarCodeSystem> CodeSystems
    {
        get { return _codeSystems; }
    }

    public BarCodeSystem CodeSystem
    {
        get { return Model.System; }
        set
        {
            if (Model.System != value)
            {
                Model.System = value;
                OnPropertyChanged();
                // The call above records the change for undo; this one shows it.
                OnPropertyChanged(nameof(CodeSystem));
                // A new detail is built for the new system. Its Parent is this object, so its
                // IsValid check runs against the text that is already there.
                Detail = GetDetail();
                //如果使用当前内容不是有效的 则显示为默认数据
                if(!Detail.IsValid)
                {
                    Text = Detail.DefaultText;
                }
                // IsValid is raised even when the text is kept, because the check now belongs to a
                // different detail.
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }


    /// <summary>
    /// Only assigned by GetDetail results. The setter raises Detail only when the reference
    /// actually changes.
    /// </summary>
    private BarCodeDetailViewModel _detail;
    public BarCodeDetailViewModel Detail
    {
        get
        {
            return _detail;
        }
        set
        {
            if(_detail != value)
            {
                _detail = value;
                OnPropertyChanged(nameof(Detail));
            }
        }
    }

    /// <summary>
    /// Maps the current CodeSystem to its detail type. Any value without a case falls back to a
    /// Code128ViewModel.
    /// </summary>
    protected virtual BarCodeDetailViewModel GetDetail()
    {
        BarCodeDetailViewModel? detail = null;
        switch(CodeSystem)
        {
            case BarCodeSystem.Codabar:
                detail = new CodabarViewModel();
                break;
            case BarCodeSystem.Code_25:
                detail = new Code25ViewModel();
                break;
            case BarCodeSystem.Code_39:
                detail = new Code39ViewModel();
                break;
            case BarCodeSystem.Code_93:
                detail = new Code93ViewModel();
                break;
            case BarCodeSystem.Code_128:
                detail = new Code128ViewModel();
                break;
            case BarCodeSystem.Code_128A:
                detail = new Code128AViewModel();
                break;
            case BarCodeSystem.Code_128B:
                detail = new Code128BViewModel();
                break;
            case BarCodeSystem.Code_128C:
                detail = new Code128CViewModel();
                break;
            case BarCodeSystem.EAN_8:
                detail = new EAN8ViewModel();
                break;
            case BarCodeSystem.EAN_8_2:
                detail = new EAN8_2ViewModel();
                break;
            case BarCodeSystem.EAN_8_5:
                detail = new EAN8_5ViewModel();
                break;
            case BarCodeSystem.EAN_13:
                detail = new EAN13ViewModel();
                break;
            case BarCodeSystem.EAN_13_2:
                detail = new EAN13_2ViewModel();
                break;
            case BarCodeSystem.EAN_13_5:
                detail = new EAN13_5ViewModel();
                break;
            case BarCodeSystem.EAN_128:
                detail = new EAN128ViewModel();
                break;
            case BarCodeSystem.ITF:
                detail = new ITFViewModel();
                break;
            case BarCodeSystem.ITF14:
                detail = new ITF14ViewModel();
                break;
            case BarCodeSystem.RSS_14:
                detail = new RSS14ViewModel();
                break;
            case BarCodeSystem.UPC_A:
                detail = new UPCAViewModel();
                break;
            case BarCodeSystem.UPC_A_2:
                detail = new UPCA_2ViewModel();
                break;
            case BarCodeSystem.UPC_A_5:
                detail = new UPCA_5ViewModel();
                break;
            case BarCodeSystem.UPC_E:
                detail = new UPCEViewModel();
                break;
            case BarCodeSystem.UPC_E_2:
                detail = new UPCE_2ViewModel();
                break;
            case BarCodeSystem.UPC_E_5:
                detail = new UPCE_5ViewModel();
                break;
            default:
                detail = new Code128ViewModel();
                break;
        }
        // Parent is set before Initialize so that Initialize can already read Text and the model
        // through it.
        detail.Parent = this;
        detail.Initialize();
        return detail;
    }

    protected virtual void UpdateDetial() { }



    /// <summary>
    /// After a bound value changes, the detail is refreshed and the text-related properties are
    /// re-announced, so the view re-reads them.
    /// </summary>
    public override void OnBindingValueChanged()
    {
        base.OnBindingValueChanged();
        OnTextChanged();
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(InputText));
        OnPropertyChanged(nameof(IsValid));
    }

    public override bool CanAntiWhite()
    {
        return false;
    }    

    public override bool CanUpdateHeight
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The getter reads base.Text, while the setter writes Model.Text directly.
    /// </summary>
    public override string Text
    {
        get
        {
            return base.Text;
        }
        set
        {
            if (Model.Text != value)
            {
                Model.Text = value;                
            }
            // These run even when the value equals the stored text, so setting the same text still
            // refreshes the detail and the bindings.
            OnTextChanged();
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(InputText));
            OnPropertyChanged(nameof(IsValid));
        }
    }

    /// <summary>
    /// Forwarding to the detail lets details that split the text, such as supplement bar codes,
    /// re-announce their parts.
    /// </summary>
    protected override void OnTextChanged()
    {
        base.OnTextChanged();
        Detail.OnTextChanged();
        OnPropertyChanged(nameof(IsValid));
    }

    /// <summary>
    /// Reads the same stored text as Text (a dropped text only while the box is set back). The
    /// setter goes through Text, so both sets of notifications are raised.
    /// </summary>
    public override string InputText
    {
        get
        {
            return _droppedText ?? base.Text;
        }
        set
        {
            // Entering exactly the stored text does nothing, and no notification is raised.
            if (Model.Text != value)
            {
                // Text the code system can't hold (IsValidText) is dropped; the notification
                // shows the stored text again.
                if (IsValidText(value))
                {
                    Text = value;
                    OnPropertyChanged();
                }
                else
                {
                    // Once the box has taken the input: a binding passes on only a value that
                    // differs from the one it last read, so it reads the dropped text first.
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        // Example: under Code_39 the box holds "AB" and the user types "AB-". The
                        // first notification makes the binding read "AB-". The second one then
                        // differs from it and makes the binding read "AB" back.
                        _droppedText = value;
                        OnPropertyChanged(nameof(InputText));
                        _droppedText = null;
                        OnPropertyChanged(nameof(InputText));
                    });
                }
                // The call above records the change for undo; this one shows it.
                OnPropertyChanged(nameof(InputText));
            }
        }
    }

    /// <summary>
    /// Non-null only inside the posted callback, between its two notifications.
    /// </summary>
    private string _droppedText;

    /// <summary>
    /// Delegates to the current detail. Unlike IsValidText, this check normally rejects empty text.
    /// </summary>
    public bool IsValid
    {
        get 
        {
            return Detail.IsValid;
        }
    }


    /// <summary>
    /// Only ASCII digits count; other Unicode digits are rejected.
    /// </summary>
    private static bool IsNumber(char source)
    {
        return (source >= '0' && source <= '9');
    }

    /// <summary>
    /// Only the ASCII letters a–z and A–Z count; accented letters are rejected.
    /// </summary>
    private static bool IsEnglishletter(char source)
    {
        return (source >= 'a' && source <= 'z')
        || (source >= 'A' && source <= 'Z');
    }

    /// <summary>
    /// This is a per-character filter for typed input only; it doesn't check length or check
    /// digits. Code_128C, EAN_128, ITF14, RSS_14 and all supplement variants fall to the default
    /// case, which allows digits only.
    /// </summary>
    private bool IsValidText(string text)
    {
        switch (CodeSystem)
        {
            case BarCodeSystem.Codabar:
                return IsValidCodebar(text);
            case BarCodeSystem.Code_39:
            case BarCodeSystem.Code_93:
                return IsValidNumberAndEnglishLitterString(text);
            case BarCodeSystem.Code_128:
            case BarCodeSystem.Code_128A:
            case BarCodeSystem.Code_128B:
                return IsAsciiString(text);
            case BarCodeSystem.EAN_8:
            case BarCodeSystem.EAN_13:
            case BarCodeSystem.ITF:
            case BarCodeSystem.UPC_A:
            case BarCodeSystem.UPC_E:
                return IsValidNumberString(text);
            default:
                return IsValidNumberString(text);
        }
    }

    /// <summary>
    /// Null and empty text pass. Any character above 127 fails, so "abc" passes and "é" (233)
    /// fails.
    /// </summary>
    private bool IsAsciiString(string text)
    {
        if (text == null)
        {
            return true;
        }

        foreach (char source in text)
        {
            if (source > 127)
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsValidNumberString(string text)
    {
        // Empty input passes, so the box can always be cleared; IsValid then reports the empty
        // text through the detail.
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }
        for (int i = 0; i < text.Length; i++)
        {
            if (!IsNumber(text[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Letters and digits only: "ABC123" passes, while "AB 1" and "AB-" fail.
    /// </summary>
    private static bool IsValidNumberAndEnglishLitterString(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (!IsNumber(c) && !IsEnglishletter(c))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The symbols Codabar input may use besides digits; letters are allowed only at the ends.
    /// </summary>
    private static List<Char> _codebarChars = new List<Char>()
    {
        '$',
        '+',
        '-'
    };
    /// <summary>
    /// The first and last characters may each be a digit, a letter or one of the symbols, while
    /// inner characters may only be digits or symbols. "A12345678A" passes and "A1B2A" fails at
    /// 'B'. A one-character text is checked once, as both first and last character.
    /// </summary>
    private static bool IsValidCodebar(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        char begin = text.First();
        char end = text.Last();
        if (!(IsNumber(begin) || IsEnglishletter(begin) || _codebarChars.Contains(begin)))
        {
            return false;
        }
        if (!(IsNumber(end) || IsEnglishletter(end) || _codebarChars.Contains(end)))
        {
            return false;
        }
        //去除头部和尾部
        if (text.Length > 2)
        {
            // Only inner characters are checked here; for a length of 2 or less, only the two ends
            // are checked.
            for (int i = 1; i < text.Length - 1; i++)
            {
                char c = text[i];
                if (!(IsNumber(c) || _codebarChars.Contains(c)))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public override bool CanFlip
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null while there is no model. Otherwise it adds the system and text position to the
    /// base values, keyed by their property names.
    /// </summary>
    public override Dictionary<string, object> GetCurrentValues()
    {
        if (Model == null)
            return null;

        var values = base.GetCurrentValues();
        // The keys are the property names, so they match the names raised by OnPropertyChanged.
        values[nameof(CodeSystem)] = CodeSystem;
        values[nameof(TextPosition)] = TextPosition;
        return values;
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    public override bool IsRotateAdsorptionEnabled => true;
}
