/*
 * Holds the editor's fixed shortcut table: one shared HotKey per action, each with a resource key
 * for its name, either a KeyGesture or custom display text, and Command left null. Every action is
 * exposed three ways: the HotKey itself, its KeyGesture, and its display string, the last two read
 * through the HotKey on each access. The HotKeys are then gathered into four group lists.
 * Everything is static and filled by field initializers, which run in the order written, so the
 * group lists must stay below the HotKeys they collect.
 */
using Avalonia.Input;
using System.Collections.Generic;

namespace norlenex.Editor.ViewModels.InputGestures;

/// <summary>
/// No instance state is kept. Each HotKey and each list is built once, by the static initializers,
/// when the type is first used.
/// </summary>
public class HotKeysManager
{
    #region 基础操作
    /// <summary>
    /// 新建文档
    /// </summary>
    private static HotKey newLable = new HotKey()
    {
        NameResourceKey = "HotKey.NewLable",
        InputGesture = new KeyGesture(Key.N, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Returns the same instance on every read. A Command or gesture assigned through it later is
    /// therefore seen by every other accessor and by the group list that holds it.
    /// </summary>
    public static HotKey NewLable => newLable;

    /// <summary>
    /// Ctrl+N. The ! only silences the nullable warning and performs no check, so a HotKey without
    /// a gesture yields null here.
    /// </summary>
    public static KeyGesture NewLableInputGesture
    {
        get
        {
            return NewLable.InputGesture!;
        }
    }
    /// <summary>
    /// Recomputed on each read through GestrueKeyString. No custom text is set here, so the gesture
    /// goes through Avalonia's platform converter and is cut at the first comma. The ! again adds
    /// no check.
    /// </summary>
    public static string NewLableInputGestureString
    {
        get
        {
            return NewLable.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 打开文档
    /// </summary>
    private static HotKey openLable = new HotKey()
    {
        NameResourceKey = "HotKey.OpenLable",
        InputGesture = new KeyGesture(Key.O, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+O, the same shape as NewLable: one letter plus Control.
    /// </summary>
    public static HotKey OpenLable => openLable;

    /// <summary>
    /// Returns the KeyGesture object stored in the shared HotKey, so replacing
    /// OpenLable.InputGesture changes what this returns.
    /// </summary>
    public static KeyGesture OpenLableInputGesture
    {
        get
        {
            return OpenLable.InputGesture!;
        }
    }
    /// <summary>
    /// Where the platform text reads "Ctrl+O", the HotKey's GestrueKeys turns it into ["Ctrl",
    /// "O"].
    /// </summary>
    public static string OpenLableInputGestureString
    {
        get
        {
            return OpenLable.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 保存文档
    /// </summary>
    private static HotKey saveLable = new HotKey()
    {
        NameResourceKey = "HotKey.SaveLable",
        InputGesture = new KeyGesture(Key.S, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+S. SaveAsLable uses the same letter with Shift added, so the two differ only in their
    /// modifiers.
    /// </summary>
    public static HotKey SaveLable => saveLable;

    public static KeyGesture SaveLableInputGesture
    {
        get
        {
            return SaveLable.InputGesture!;
        }
    }
    /// <summary>
    /// The text comes from the converter, so its exact wording depends on the platform the editor
    /// runs on.
    /// </summary>
    public static string SaveLableInputGestureString
    {
        get
        {
            return SaveLable.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 另存为文档
    /// </summary>
    private static HotKey saveAsLable = new HotKey()
    {
        NameResourceKey = "HotKey.SaveAsLable",
        InputGesture = new KeyGesture(Key.S, KeyModifiers.Shift | KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// The modifiers are combined as flags with |, so this one gesture needs both Shift and Control
    /// held. Where the platform text joins them with '+', GestrueKeysWithDelimiter yields five
    /// entries, keys and '+' alternating.
    /// </summary>
    public static HotKey SaveAsLable => saveAsLable;

    public static KeyGesture SaveAsLableInputGesture
    {
        get
        {
            return SaveAsLable.InputGesture!;
        }
    }
    public static string SaveAsLableInputGestureString
    {
        get
        {
            return SaveAsLable.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 打印文档
    /// </summary>
    private static HotKey printLable = new HotKey()
    {
        NameResourceKey = "HotKey.PrintLable",
        InputGesture = new KeyGesture(Key.P, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+P.
    /// </summary>
    public static HotKey PrintLable => printLable;

    public static KeyGesture PrintLableInputGesture
    {
        get
        {
            return PrintLable.InputGesture!;
        }
    }
    public static string PrintLableInputGestureString
    {
        get
        {
            return PrintLable.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 放大视角
    /// </summary>
    private static HotKey zoomInDocument = new HotKey()
    {
        NameResourceKey = "HotKey.ZoomInDocument",
        Command = null,
        IsUseCustomGestrueKeyString = true,
        CustomGestrueKeyString = $"Ctrl{HotKey.MODIFIERS_DELIMITER}MouseWheelUp",
    };

    /// <summary>
    /// Has no KeyGesture. Its display text is the fixed string "Ctrl+MouseWheelUp", built with
    /// MODIFIERS_DELIMITER so that GestrueKeys splits it into ["Ctrl", "MouseWheelUp"] just like
    /// converter output.
    /// </summary>
    public static HotKey ZoomInDocument => zoomInDocument;

    /// <summary>
    /// InputGesture is never set for this HotKey, so this returns null despite the non-nullable
    /// return type.
    /// </summary>
    public static KeyGesture ZoomInDocumentInputGesture
    {
        get
        {
            return ZoomInDocument.InputGesture!;
        }
    }
    /// <summary>
    /// IsUseCustomGestrueKeyString is true, so GestrueKeyString returns the custom text directly
    /// and the platform converter is never called.
    /// </summary>
    public static string ZoomInDocumentInputGestureString
    {
        get
        {
            return ZoomInDocument.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 缩小视角
    /// </summary>
    private static HotKey zoomOutDocument = new HotKey()
    {
        NameResourceKey = "HotKey.ZoomOutDocument",
        Command = null,
        IsUseCustomGestrueKeyString = true,
        CustomGestrueKeyString = $"Ctrl{HotKey.MODIFIERS_DELIMITER}MouseWheelDown",
    };

    /// <summary>
    /// Mirror of ZoomInDocument using "Ctrl+MouseWheelDown"; there is no KeyGesture.
    /// </summary>
    public static HotKey ZoomOutDocument => zoomOutDocument;

    /// <summary>
    /// Returns null, for the same reason as ZoomInDocumentInputGesture.
    /// </summary>
    public static KeyGesture ZoomOutDocumentInputGesture
    {
        get
        {
            return ZoomOutDocument.InputGesture!;
        }
    }
    /// <summary>
    /// Always the fixed custom text, whatever the platform.
    /// </summary>
    public static string ZoomOutDocumentInputGestureString
    {
        get
        {
            return ZoomOutDocument.GestrueKeyString!;
        }
    }
    /// <summary>
    /// Uses the custom text "Ctrl+MouseLeftPress" and no KeyGesture, as the zoom entries do, so its
    /// text splits into ["Ctrl", "MouseLeftPress"].
    /// </summary>
    private static HotKey moveDocument = new HotKey()
    {
        NameResourceKey = "HotKey.MoveDocument",
        Command = null,
        IsUseCustomGestrueKeyString = true,
        CustomGestrueKeyString = $"Ctrl{HotKey.MODIFIERS_DELIMITER}MouseLeftPress",
    };

    public static HotKey MoveDocument => moveDocument;

    /// <summary>
    /// Returns null, because this HotKey sets no InputGesture.
    /// </summary>
    public static KeyGesture MoveDocumentInputGesture
    {
        get
        {
            return MoveDocument.InputGesture!;
        }
    }
    /// <summary>
    /// Returns the custom text unchanged.
    /// </summary>
    public static string MoveDocumentInputGestureString
    {
        get
        {
            return MoveDocument.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 使用视角与画布自适应
    /// </summary>
    private static HotKey zoomAdaptDocument = new HotKey()
    {
        NameResourceKey = "HotKey.ZoomAdaptDocument",
        InputGesture = new KeyGesture(Key.F3, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+F3, a function key with a modifier; the text still comes from the platform converter.
    /// </summary>
    public static HotKey ZoomAdaptDocument => zoomAdaptDocument;

    public static KeyGesture ZoomAdaptDocumentInputGesture
    {
        get
        {
            return ZoomAdaptDocument.InputGesture!;
        }
    }
    public static string ZoomAdaptDocumentInputGestureString
    {
        get
        {
            return ZoomAdaptDocument.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 帮助窗口
    /// </summary>
    private static HotKey helpWindow = new HotKey()
    {
        NameResourceKey = "HotKey.HelpWindow",
        InputGesture = new KeyGesture(Key.F1),
        Command = null,
    };

    /// <summary>
    /// F1 with no modifier, because the constructor's modifier argument is left out.
    /// </summary>
    public static HotKey HelpWindow => helpWindow;

    public static KeyGesture HelpWindowInputGesture
    {
        get
        {
            return HelpWindow.InputGesture!;
        }
    }
    public static string HelpWindowInputGestureString
    {
        get
        {
            return HelpWindow.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 关闭程序
    /// </summary>
    private static HotKey closeWindow = new HotKey()
    {
        NameResourceKey = "HotKey.CloseWindow",
        InputGesture = new KeyGesture(Key.F4, KeyModifiers.Alt),
        Command = null,
    };

    /// <summary>
    /// Alt+F4, the only entry in this class that uses Alt.
    /// </summary>
    public static HotKey CloseWindow => closeWindow;

    public static KeyGesture CloseWindowInputGesture
    {
        get
        {
            return CloseWindow.InputGesture!;
        }
    }
    public static string CloseWindowInputGestureString
    {
        get
        {
            return CloseWindow.GestrueKeyString!;
        }
    }

    #endregion

    #region 元素操作
    /// <summary>
    /// 复制元素
    /// </summary>
    private static HotKey copyElement = new HotKey()
    {
        NameResourceKey = "HotKey.CopyElement",
        InputGesture = new KeyGesture(Key.C, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Element entries start here. Ctrl+C, and below it Ctrl+V and Ctrl+X, follow the same
    /// letter-plus-Control pattern as the document entries.
    /// </summary>
    public static HotKey CopyElement => copyElement;

    public static KeyGesture CopyElementInputGesture
    {
        get
        {
            return CopyElement.InputGesture!;
        }
    }
    public static string CopyElementInputGestureString
    {
        get
        {
            return CopyElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 粘贴元素
    /// </summary>
    private static HotKey pasteElement = new HotKey()
    {
        NameResourceKey = "HotKey.PasteElement",
        InputGesture = new KeyGesture(Key.V, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+V.
    /// </summary>
    public static HotKey PasteElement => pasteElement;

    public static KeyGesture PasteElementInputGesture
    {
        get
        {
            return PasteElement.InputGesture!;
        }
    }
    public static string PasteElementInputGestureString
    {
        get
        {
            return PasteElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 剪切元素
    /// </summary>
    private static HotKey cutElement = new HotKey()
    {
        NameResourceKey = "HotKey.CutElement",
        InputGesture = new KeyGesture(Key.X, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+X.
    /// </summary>
    public static HotKey CutElement => cutElement;

    public static KeyGesture CutElementInputGesture
    {
        get
        {
            return CutElement.InputGesture!;
        }
    }
    public static string CutElementInputGestureString
    {
        get
        {
            return CutElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 全选元素
    /// </summary>
    private static HotKey selectAllElement = new HotKey()
    {
        NameResourceKey = "HotKey.SelectAllElement",
        InputGesture = new KeyGesture(Key.A, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+A.
    /// </summary>
    public static HotKey SelectAllElement => selectAllElement;

    public static KeyGesture SelectAllElementInputGesture
    {
        get
        {
            return SelectAllElement.InputGesture!;
        }
    }
    public static string SelectAllElementInputGestureString
    {
        get
        {
            return SelectAllElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 删除元素
    /// </summary>
    private static HotKey deleteElement = new HotKey()
    {
        NameResourceKey = "HotKey.DeleteElement",
        InputGesture = new KeyGesture(Key.Delete, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// Delete, with KeyModifiers.None written out. This is the same no-modifier state as
    /// HelpWindow's key-only form.
    /// </summary>
    public static HotKey DeleteElement => deleteElement;

    public static KeyGesture DeleteElementInputGesture
    {
        get
        {
            return DeleteElement.InputGesture!;
        }
    }
    public static string DeleteElementInputGestureString
    {
        get
        {
            return DeleteElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 撤销
    /// </summary>
    private static HotKey undoElement = new HotKey()
    {
        NameResourceKey = "HotKey.UndoElement",
        InputGesture = new KeyGesture(Key.Z, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Z; RedoElement below uses Ctrl+Y.
    /// </summary>
    public static HotKey UndoElement => undoElement;

    public static KeyGesture UndoElementInputGesture
    {
        get
        {
            return UndoElement.InputGesture!;
        }
    }
    public static string UndoElementInputGestureString
    {
        get
        {
            return UndoElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 重做
    /// </summary>
    private static HotKey redoElement = new HotKey()
    {
        NameResourceKey = "HotKey.RedoElement",
        InputGesture = new KeyGesture(Key.Y, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Y.
    /// </summary>
    public static HotKey RedoElement => redoElement;

    public static KeyGesture RedoElementInputGesture
    {
        get
        {
            return RedoElement.InputGesture!;
        }
    }
    public static string RedoElementInputGestureString
    {
        get
        {
            return RedoElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 从视图中选择元素
    /// </summary>
    private static HotKey changeSelectedElement = new HotKey()
    {
        NameResourceKey = "HotKey.ChangeSelectedElement",
        InputGesture = new KeyGesture(Key.Tab, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// Plain Tab. ChangeSelectedLabel uses Ctrl+Tab, so the two are told apart only by Control.
    /// </summary>
    public static HotKey ChangeSelectedElement => changeSelectedElement;

    public static KeyGesture ChangeSelectedElementInputGesture
    {
        get
        {
            return ChangeSelectedElement.InputGesture!;
        }
    }
    public static string ChangeSelectedElementInputGestureString
    {
        get
        {
            return ChangeSelectedElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向上移动少量
    /// </summary>
    private static HotKey upElement = new HotKey()
    {
        NameResourceKey = "HotKey.UpElement",
        InputGesture = new KeyGesture(Key.Up, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// The four plain arrow keys belong to UpElement through RightElement, and the LittleElement
    /// entries use the same arrows with Control. This class defines only the gestures; how far an
    /// element moves is not set here.
    /// </summary>
    public static HotKey UpElement => upElement;

    public static KeyGesture UpElementInputGesture
    {
        get
        {
            return UpElement.InputGesture!;
        }
    }
    public static string UpElementInputGestureString
    {
        get
        {
            return UpElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向下移动少量
    /// </summary>
    private static HotKey downElement = new HotKey()
    {
        NameResourceKey = "HotKey.DownElement",
        InputGesture = new KeyGesture(Key.Down, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// Plain Down.
    /// </summary>
    public static HotKey DownElement => downElement;

    public static KeyGesture DownElementInputGesture
    {
        get
        {
            return DownElement.InputGesture!;
        }
    }
    public static string DownElementInputGestureString
    {
        get
        {
            return DownElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向左移动少量
    /// </summary>
    private static HotKey leftElement = new HotKey()
    {
        NameResourceKey = "HotKey.LeftElement",
        InputGesture = new KeyGesture(Key.Left, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// Plain Left.
    /// </summary>
    public static HotKey LeftElement => leftElement;

    public static KeyGesture LeftElementInputGesture
    {
        get
        {
            return LeftElement.InputGesture!;
        }
    }
    public static string LeftElementInputGestureString
    {
        get
        {
            return LeftElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向右移动少量
    /// </summary>
    private static HotKey rightElement = new HotKey()
    {
        NameResourceKey = "HotKey.RightElement",
        InputGesture = new KeyGesture(Key.Right, KeyModifiers.None),
        Command = null,
    };

    /// <summary>
    /// Plain Right.
    /// </summary>
    public static HotKey RightElement => rightElement;

    public static KeyGesture RightElementInputGesture
    {
        get
        {
            return RightElement.InputGesture!;
        }
    }
    public static string RightElementInputGestureString
    {
        get
        {
            return RightElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向上移动
    /// </summary>
    private static HotKey upLittleElement = new HotKey()
    {
        NameResourceKey = "HotKey.UpLittleElement",
        InputGesture = new KeyGesture(Key.Up, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Up, paired with UpElement on plain Up.
    /// </summary>
    public static HotKey UpLittleElement => upLittleElement;

    public static KeyGesture UpLittleElementInputGesture
    {
        get
        {
            return UpLittleElement.InputGesture!;
        }
    }
    public static string UpLittleElementInputGestureString
    {
        get
        {
            return UpLittleElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向下移动
    /// </summary>
    private static HotKey downLittleElement = new HotKey()
    {
        NameResourceKey = "HotKey.DownLittleElement",
        InputGesture = new KeyGesture(Key.Down, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Down.
    /// </summary>
    public static HotKey DownLittleElement => downLittleElement;

    public static KeyGesture DownLittleElementInputGesture
    {
        get
        {
            return DownLittleElement.InputGesture!;
        }
    }
    public static string DownLittleElementInputGestureString
    {
        get
        {
            return DownLittleElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向左移动
    /// </summary>
    private static HotKey leftLittleElement = new HotKey()
    {
        NameResourceKey = "HotKey.LeftLittleElement",
        InputGesture = new KeyGesture(Key.Left, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Left.
    /// </summary>
    public static HotKey LeftLittleElement => leftLittleElement;

    public static KeyGesture LeftLittleElementInputGesture
    {
        get
        {
            return LeftLittleElement.InputGesture!;
        }
    }
    public static string LeftLittleElementInputGestureString
    {
        get
        {
            return LeftLittleElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 将所选元素向右移动
    /// </summary>
    private static HotKey rightLittleElement = new HotKey()
    {
        NameResourceKey = "HotKey.RightLittleElement",
        InputGesture = new KeyGesture(Key.Right, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Right.
    /// </summary>
    public static HotKey RightLittleElement => rightLittleElement;

    public static KeyGesture RightLittleElementInputGesture
    {
        get
        {
            return RightLittleElement.InputGesture!;
        }
    }
    public static string RightLittleElementInputGestureString
    {
        get
        {
            return RightLittleElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 令所选元素加粗/取消加粗
    /// </summary>
    private static HotKey boldElement = new HotKey()
    {
        NameResourceKey = "HotKey.BoldElement",
        InputGesture = new KeyGesture(Key.B, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+B. BoldElement, ItalicsElement and UnderLineElement are three letter shortcuts with
    /// Control.
    /// </summary>
    public static HotKey BoldElement => boldElement;

    public static KeyGesture BoldElementInputGesture
    {
        get
        {
            return BoldElement.InputGesture!;
        }
    }
    public static string BoldElementInputGestureString
    {
        get
        {
            return BoldElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 令所选元素倾斜/不倾斜
    /// </summary>
    private static HotKey italicsElement = new HotKey()
    {
        NameResourceKey = "HotKey.ItalicsElement",
        InputGesture = new KeyGesture(Key.I, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+I.
    /// </summary>
    public static HotKey ItalicsElement => italicsElement;

    public static KeyGesture ItalicsElementInputGesture
    {
        get
        {
            return ItalicsElement.InputGesture!;
        }
    }
    public static string ItalicsElementInputGestureString
    {
        get
        {
            return ItalicsElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 令所选元素有下划线/取消下划线
    /// </summary>
    private static HotKey underLineElement = new HotKey()
    {
        NameResourceKey = "HotKey.UnderLineElement",
        InputGesture = new KeyGesture(Key.U, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+U.
    /// </summary>
    public static HotKey UnderLineElement => underLineElement;

    public static KeyGesture UnderLineElementInputGesture
    {
        get
        {
            return UnderLineElement.InputGesture!;
        }
    }
    public static string UnderLineElementInputGestureString
    {
        get
        {
            return UnderLineElement.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 令所选元素顺时针旋转90度
    /// </summary>
    private static HotKey rotate90ClockwiseElement = new HotKey()
    {
        NameResourceKey = "HotKey.Rotate90ClockwiseElement",
        InputGesture = new KeyGesture(Key.T, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+T.
    /// </summary>
    public static HotKey Rotate90ClockwiseElement => rotate90ClockwiseElement;

    public static KeyGesture Rotate90ClockwiseElementInputGesture
    {
        get
        {
            return Rotate90ClockwiseElement.InputGesture!;
        }
    }
    public static string Rotate90ClockwiseElementInputGestureString
    {
        get
        {
            return Rotate90ClockwiseElement.GestrueKeyString!;
        }
    }
    #endregion

    #region 标签操作
    /// <summary>
    /// 从视图中选择标签
    /// </summary>
    private static HotKey changeSelectedLabel = new HotKey()
    {
        NameResourceKey = "HotKey.ChangeSelectedLabel",
        InputGesture = new KeyGesture(Key.Tab, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+Tab, the Control variant of ChangeSelectedElement's Tab.
    /// </summary>
    public static HotKey ChangeSelectedLabel => changeSelectedLabel;

    public static KeyGesture ChangeSelectedLabelInputGesture
    {
        get
        {
            return ChangeSelectedLabel.InputGesture!;
        }
    }
    public static string ChangeSelectedLabelInputGestureString
    {
        get
        {
            return ChangeSelectedLabel.GestrueKeyString!;
        }
    }

    /// <summary>
    /// 关闭标签
    /// </summary>
    private static HotKey closeLabel = new HotKey()
    {
        NameResourceKey = "HotKey.CloseLabel",
        InputGesture = new KeyGesture(Key.W, KeyModifiers.Control),
        Command = null,
    };

    /// <summary>
    /// Ctrl+W.
    /// </summary>
    public static HotKey CloseLabel => closeLabel;

    public static KeyGesture CloseLabelInputGesture
    {
        get
        {
            return CloseLabel.InputGesture!;
        }
    }
    public static string CloseLabelInputGestureString
    {
        get
        {
            return CloseLabel.GestrueKeyString!;
        }
    }

    #endregion

    #region 分类组集合
    /// <summary>
    /// Built from the public properties, which read the fields above. Static initializers run top
    /// to bottom, so moving this list above those fields would fill it with nulls. It has ten
    /// entries, from NewLable to CloseWindow, in the order readers will see them.
    /// </summary>
    private static List<HotKey> basicOperates = new List<HotKey>()
    {
        NewLable, OpenLable, SaveLable, SaveAsLable, PrintLable, ZoomInDocument,
        ZoomOutDocument,ZoomAdaptDocument,HelpWindow,CloseWindow
    };

    /// <summary>
    /// The same List object is returned on every read, so an Add or Remove by one caller changes
    /// the group for all callers.
    /// </summary>
    public static List<HotKey> BasicOperates => basicOperates;

    /// <summary>
    /// Eight entries: clipboard, select all, delete, undo and redo, and Tab selection.
    /// </summary>
    private static List<HotKey> basicElementOperates = new List<HotKey>()
    {
        CopyElement,PasteElement,CutElement,SelectAllElement,DeleteElement,
        UndoElement,RedoElement,ChangeSelectedElement
    };

    public static List<HotKey> BasicElementOperates => basicElementOperates;

    /// <summary>
    /// Twelve entries: the eight arrow moves, then the three text-style shortcuts and the rotation.
    /// </summary>
    private static List<HotKey> elementOperates = new List<HotKey>()
    {
        UpElement, DownElement, LeftElement, RightElement, UpLittleElement, DownLittleElement,
        LeftLittleElement,RightLittleElement,BoldElement,ItalicsElement,UnderLineElement,Rotate90ClockwiseElement
    };

    public static List<HotKey> ElementOperates => elementOperates;

    /// <summary>
    /// Two entries, ChangeSelectedLabel and CloseLabel.
    /// </summary>
    private static List<HotKey> labelOperates = new List<HotKey>() { ChangeSelectedLabel, CloseLabel };

    public static List<HotKey> LabelOperates => labelOperates;
    #endregion
}
