/*
 * Defines a fixed set of application shortcuts and turns each one into text for display.
 * HotKeysManager builds one static HotKey per action. Each pairs a resource key for its name with
 * a WPF KeyGesture or MouseGesture. Each is exposed through three read-only properties and, for
 * most, through one of four category lists that hold the same instances. HotKey works out its text
 * on each read: a custom string when flagged, otherwise the output of the matching WPF gesture
 * converter, which can then be split on the modifier delimiter into key parts. All instances are
 * static and mutable, so a change to one is seen by every property and list that reaches it.
 */
namespace Norlenex.InputGestures
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Utils;

    /// <summary>
    /// Static registry only: it has no instance members, and every HotKey it exposes is created
    /// once during static initialization and shared by all callers. Field initializers run in
    /// textual order, and the category lists at the end depend on that order.
    /// </summary>
    public class HotKeysManager
    {
        /// <summary>
        /// Each shortcut follows the same pattern: a private field built with an object
        /// initializer, a property returning the instance, and two pass-through properties for its
        /// gesture and its display text. Command is null in every definition. Because the instance
        /// is shared, a command assigned to it later is visible through the property and through
        /// every list that contains it.
        /// </summary>
        private static HotKey newLable =
            new HotKey
            {
                NameResourceKey = "HotKey.NewLable",
                InputGesture = new KeyGesture(Key.N, ModifierKeys.Control),
                Command = null
            };

        /// <summary>
        /// Returns the shared instance itself, so setting InputGesture, Command or the
        /// custom-string properties on the result changes what every other reader sees.
        /// </summary>
        public static HotKey NewLable
        {
            get { return newLable; }
        }

        /// <summary>
        /// Reads through the NewLable property on each call instead of caching, so replacing the
        /// gesture on the shared instance is reflected here.
        /// </summary>
        public static InputGesture NewLableInputGesture
        {
            get
            {
                return NewLable.InputGesture;
            }
        }
        /// <summary>
        /// Recomputed on every read by HotKey.GestrueKeyString. For Key.N with Control the key
        /// converter yields Ctrl+N, which has no comma, so it is returned unchanged.
        /// </summary>
        public static string NewLableInputGestureString
        {
            get
            {
                return NewLable.GestrueKeyString;
            }
        }


        private static HotKey openLable =
            new HotKey
            {
                NameResourceKey = "HotKey.OpenLable",
                InputGesture = new KeyGesture(Key.O, ModifierKeys.Control),
                Command = null
            };

        public static HotKey OpenLable
        {
            get { return openLable; }
        }

        public static InputGesture OpenLableInputGesture
        {
            get
            {
                return OpenLable.InputGesture;
            }
        }
        public static string OpenLableInputGestureString
        {
            get
            {
                return OpenLable.GestrueKeyString;
            }
        }


        private static HotKey saveLable =
            new HotKey
            {
                NameResourceKey = "HotKey.SaveLable",
                InputGesture = new KeyGesture(Key.S, ModifierKeys.Control),
                Command = null
            };

        public static HotKey SaveLable
        {
            get { return saveLable; }
        }

        public static InputGesture SaveLableInputGesture
        {
            get
            {
                return SaveLable.InputGesture;
            }
        }
        public static string SaveLableInputGestureString
        {
            get
            {
                return SaveLable.GestrueKeyString;
            }
        }


        /// <summary>
        /// Combines two modifier flags, which the key converter writes before the key, giving
        /// Ctrl+Shift+S; GestrueKeys splits that into Ctrl, Shift and S. It uses the same Key.S as
        /// SaveLable and differs only by Shift.
        /// </summary>
        private static HotKey saveAsLable =
            new HotKey
            {
                NameResourceKey = "HotKey.SaveAsLable",
                InputGesture = new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift),
                Command = null
            };

        public static HotKey SaveAsLable
        {
            get { return saveAsLable; }
        }

        public static InputGesture SaveAsLableInputGesture
        {
            get
            {
                return SaveAsLable.InputGesture;
            }
        }
        public static string SaveAsLableInputGestureString
        {
            get
            {
                return SaveAsLable.GestrueKeyString;
            }
        }


        private static HotKey printLable =
            new HotKey
            {
                NameResourceKey = "HotKey.PrintLable",
                InputGesture = new KeyGesture(Key.P, ModifierKeys.Control),
                Command = null
            };

        public static HotKey PrintLable
        {
            get { return printLable; }
        }

        public static InputGesture PrintLableInputGesture
        {
            get
            {
                return PrintLable.InputGesture;
            }
        }
        public static string PrintLableInputGestureString
        {
            get
            {
                return PrintLable.GestrueKeyString;
            }
        }


        /// <summary>
        /// WPF MouseAction has no separate wheel-up or wheel-down value, so the gesture is
        /// WheelClick with Control and the displayed text comes from CustomGestrueKeyString instead
        /// of the mouse converter. With MODIFIERS_DELIMITER as + the string is Ctrl+MouseWheelUp,
        /// which GestrueKeys splits into Ctrl and MouseWheelUp.
        /// </summary>
        private static HotKey zoomInDocument =
            new HotKey
            {
                NameResourceKey = "HotKey.ZoomInDocument",
                InputGesture = new MouseGesture(MouseAction.WheelClick, ModifierKeys.Control),
                Command = null,
                IsUseCustomGestrueKeyString = true,
                CustomGestrueKeyString = string.Format("Ctrl{0}MouseWheelUp", HotKey.MODIFIERS_DELIMITER)
            };

        public static HotKey ZoomInDocument
        {
            get { return zoomInDocument; }
        }

        public static InputGesture ZoomInDocumentInputGesture
        {
            get
            {
                return ZoomInDocument.InputGesture;
            }
        }
        public static string ZoomInDocumentInputGestureString
        {
            get
            {
                return ZoomInDocument.GestrueKeyString;
            }
        }


        /// <summary>
        /// Built from the same MouseGesture values as ZoomInDocument. Only the custom string,
        /// Ctrl+MouseWheelDown, tells the two apart in displayed text, because
        /// IsUseCustomGestrueKeyString makes GestrueKeyString skip the converter.
        /// </summary>
        private static HotKey zoomOutDocument =
            new HotKey
            {
                NameResourceKey = "HotKey.ZoomOutDocument",
                InputGesture = new MouseGesture(MouseAction.WheelClick, ModifierKeys.Control),
                Command = null,
                IsUseCustomGestrueKeyString = true,
                CustomGestrueKeyString = string.Format("Ctrl{0}MouseWheelDown", HotKey.MODIFIERS_DELIMITER)
            };

        public static HotKey ZoomOutDocument
        {
            get { return zoomOutDocument; }
        }

        public static InputGesture ZoomOutDocumentInputGesture
        {
            get
            {
                return ZoomOutDocument.InputGesture;
            }
        }
        public static string ZoomOutDocumentInputGestureString
        {
            get
            {
                return ZoomOutDocument.GestrueKeyString;
            }
        }


        /// <summary>
        /// The custom text Ctrl+MouseLeftPress replaces the converter output for this Control plus
        /// LeftClick gesture. It is built with the shared delimiter, so splitting yields Ctrl and
        /// MouseLeftPress.
        /// </summary>
        private static HotKey moveDocument =
            new HotKey
            {
                NameResourceKey = "HotKey.MoveDocument",
                InputGesture = new MouseGesture(MouseAction.LeftClick, ModifierKeys.Control),
                Command = null,
                IsUseCustomGestrueKeyString = true,
                CustomGestrueKeyString = string.Format("Ctrl{0}MouseLeftPress", HotKey.MODIFIERS_DELIMITER)
            };

        public static HotKey MoveDocument
        {
            get { return moveDocument; }
        }

        public static InputGesture MoveDocumentInputGesture
        {
            get
            {
                return MoveDocument.InputGesture;
            }
        }
        public static string MoveDocumentInputGestureString
        {
            get
            {
                return MoveDocument.GestrueKeyString;
            }
        }


        /// <summary>
        /// A function key combined with Control; the key converter renders it as Ctrl+F3, which
        /// splits into Ctrl and F3.
        /// </summary>
        private static HotKey zoomAdaptDocument =
            new HotKey
            {
                NameResourceKey = "HotKey.ZoomAdaptDocument",
                InputGesture = new KeyGesture(Key.F3, ModifierKeys.Control),
                Command = null
            };

        public static HotKey ZoomAdaptDocument
        {
            get { return zoomAdaptDocument; }
        }

        public static InputGesture ZoomAdaptDocumentInputGesture
        {
            get
            {
                return ZoomAdaptDocument.InputGesture;
            }
        }
        public static string ZoomAdaptDocumentInputGestureString
        {
            get
            {
                return ZoomAdaptDocument.GestrueKeyString;
            }
        }


        /// <summary>
        /// No modifiers, so the converter text is just the key name, F1. GestrueKeys returns a
        /// one-item list and GestrueKeysWithDelimiter adds no delimiter.
        /// </summary>
        private static HotKey helpWindow =
            new HotKey
            {
                NameResourceKey = "HotKey.HelpWindow",
                InputGesture = new KeyGesture(Key.F1),
                Command = null
            };

        public static HotKey HelpWindow
        {
            get { return helpWindow; }
        }

        public static InputGesture HelpWindowInputGesture
        {
            get
            {
                return HelpWindow.InputGesture;
            }
        }
        public static string HelpWindowInputGestureString
        {
            get
            {
                return HelpWindow.GestrueKeyString;
            }
        }


        /// <summary>
        /// Uses Alt rather than Control; the converter writes Alt+F4, and the split yields Alt and
        /// F4.
        /// </summary>
        private static HotKey closeWindow =
            new HotKey
            {
                NameResourceKey = "HotKey.CloseWindow",
                InputGesture = new KeyGesture(Key.F4, ModifierKeys.Alt),
                Command = null
            };

        public static HotKey CloseWindow
        {
            get { return closeWindow; }
        }

        public static InputGesture CloseWindowInputGesture
        {
            get
            {
                return CloseWindow.InputGesture;
            }
        }
        public static string CloseWindowInputGestureString
        {
            get
            {
                return CloseWindow.GestrueKeyString;
            }
        }


        /// <summary>
        /// Copy, paste, cut, select all, undo and redo each pair Control with a single letter, so
        /// each of their texts splits into exactly two parts.
        /// </summary>
        private static HotKey copyElement =
            new HotKey
            {
                NameResourceKey = "HotKey.CopyElement",
                InputGesture = new KeyGesture(Key.C, ModifierKeys.Control),
                Command = null
            };

        public static HotKey CopyElement
        {
            get { return copyElement; }
        }

        public static InputGesture CopyElementInputGesture
        {
            get
            {
                return CopyElement.InputGesture;
            }
        }
        public static string CopyElementInputGestureString
        {
            get
            {
                return CopyElement.GestrueKeyString;
            }
        }


        private static HotKey pasteElement =
         new HotKey
         {
             NameResourceKey = "HotKey.PasteElement",
             InputGesture = new KeyGesture(Key.V, ModifierKeys.Control),
             Command = null
         };

        public static HotKey PasteElement
        {
            get { return pasteElement; }
        }

        public static InputGesture PasteElementInputGesture
        {
            get
            {
                return PasteElement.InputGesture;
            }
        }
        public static string PasteElementInputGestureString
        {
            get
            {
                return PasteElement.GestrueKeyString;
            }
        }


        private static HotKey cutElement =
            new HotKey
            {
                NameResourceKey = "HotKey.CutElement",
                InputGesture = new KeyGesture(Key.X, ModifierKeys.Control),
                Command = null
            };

        public static HotKey CutElement
        {
            get { return cutElement; }
        }

        public static InputGesture CutElementInputGesture
        {
            get
            {
                return CutElement.InputGesture;
            }
        }
        public static string CutElementInputGestureString
        {
            get
            {
                return CutElement.GestrueKeyString;
            }
        }


        private static HotKey selectAllElement =
            new HotKey
            {
                NameResourceKey = "HotKey.SelectAllElement",
                InputGesture = new KeyGesture(Key.A, ModifierKeys.Control),
                Command = null
            };

        public static HotKey SelectAllElement
        {
            get { return selectAllElement; }
        }

        public static InputGesture SelectAllElementInputGesture
        {
            get
            {
                return SelectAllElement.InputGesture;
            }
        }
        public static string SelectAllElementInputGestureString
        {
            get
            {
                return SelectAllElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// A bare key like HelpWindow, so its text has a single part and no delimiter.
        /// </summary>
        private static HotKey deleteElement =
         new HotKey
         {
             NameResourceKey = "HotKey.DeleteElement",
             InputGesture = new KeyGesture(Key.Delete),
             Command = null
         };

        public static HotKey DeleteElement
        {
            get { return deleteElement; }
        }

        public static InputGesture DeleteElementInputGesture
        {
            get
            {
                return DeleteElement.InputGesture;
            }
        }
        public static string DeleteElementInputGestureString
        {
            get
            {
                return DeleteElement.GestrueKeyString;
            }
        }


        private static HotKey undoElement =
          new HotKey
          {
              NameResourceKey = "HotKey.UndoElement",
              InputGesture = new KeyGesture(Key.Z, ModifierKeys.Control),
              Command = null
          };

        public static HotKey UndoElement
        {
            get { return undoElement; }
        }

        public static InputGesture UndoElementInputGesture
        {
            get
            {
                return UndoElement.InputGesture;
            }
        }
        public static string UndoElementInputGestureString
        {
            get
            {
                return UndoElement.GestrueKeyString;
            }
        }


        private static HotKey redoElement =
            new HotKey
            {
                NameResourceKey = "HotKey.RedoElement",
                InputGesture = new KeyGesture(Key.Y, ModifierKeys.Control),
                Command = null
            };

        public static HotKey RedoElement
        {
            get { return redoElement; }
        }

        public static InputGesture RedoElementInputGesture
        {
            get
            {
                return RedoElement.InputGesture;
            }
        }
        public static string RedoElementInputGestureString
        {
            get
            {
                return RedoElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// Plain Tab here; ChangeSelectedLabel further down uses Tab with Control, so the two
        /// differ only by the modifier.
        /// </summary>
        private static HotKey changeSelectedElement =
            new HotKey
            {
                NameResourceKey = "HotKey.ChangeSelectedElement",
                InputGesture = new KeyGesture(Key.Tab),
                Command = null
            };

        public static HotKey ChangeSelectedElement
        {
            get { return changeSelectedElement; }
        }

        public static InputGesture ChangeSelectedElementInputGesture
        {
            get
            {
                return ChangeSelectedElement.InputGesture;
            }
        }
        public static string ChangeSelectedElementInputGestureString
        {
            get
            {
                return ChangeSelectedElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// The four arrow entries use bare keys. The Little variants further down reuse the same
        /// keys with Control added, for example Up here versus Ctrl+Up in UpLittleElement.
        /// </summary>
        private static HotKey upElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.UpElement",
                        InputGesture = new KeyGesture(Key.Up),
                        Command = null
                    };

        public static HotKey UpElement
        {
            get { return upElement; }
        }

        public static InputGesture UpElementInputGesture
        {
            get
            {
                return UpElement.InputGesture;
            }
        }
        public static string UpElementInputGestureString
        {
            get
            {
                return UpElement.GestrueKeyString;
            }
        }


        private static HotKey downElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.DownElement",
                        InputGesture = new KeyGesture(Key.Down),
                        Command = null
                    };

        public static HotKey DownElement
        {
            get { return downElement; }
        }

        public static InputGesture DownElementInputGesture
        {
            get
            {
                return DownElement.InputGesture;
            }
        }
        public static string DownElementInputGestureString
        {
            get
            {
                return DownElement.GestrueKeyString;
            }
        }


        private static HotKey leftElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.LeftElement",
                        InputGesture = new KeyGesture(Key.Left),
                        Command = null
                    };

        public static HotKey LeftElement
        {
            get { return leftElement; }
        }

        public static InputGesture LeftElementInputGesture
        {
            get
            {
                return LeftElement.InputGesture;
            }
        }

        public static string LeftElementInputGestureString
        {
            get
            {
                return LeftElement.GestrueKeyString;
            }
        }


        private static HotKey rightElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.RightElement",
                        InputGesture = new KeyGesture(Key.Right),
                        Command = null
                    };

        public static HotKey RightElement
        {
            get { return rightElement; }
        }

        public static InputGesture RightElementInputGesture
        {
            get
            {
                return RightElement.InputGesture;
            }
        }

        public static string RightElementInputGestureString
        {
            get
            {
                return RightElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// Control plus an arrow gives the text Ctrl+Up, which splits into Ctrl and Up. The other
        /// three Little entries follow the same pattern with Down, Left and Right.
        /// </summary>
        private static HotKey upLittleElement =
                   new HotKey
                   {
                       NameResourceKey = "HotKey.UpLittleElement",
                       InputGesture = new KeyGesture(Key.Up, ModifierKeys.Control),
                       Command = null
                   };

        public static HotKey UpLittleElement
        {
            get { return upLittleElement; }
        }

        public static InputGesture UpLittleElementInputGesture
        {
            get
            {
                return UpLittleElement.InputGesture;
            }
        }
        public static string UpLittleElementInputGestureString
        {
            get
            {
                return UpLittleElement.GestrueKeyString;
            }
        }


        private static HotKey downLittleElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.DownLittleElement",
                        InputGesture = new KeyGesture(Key.Down, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey DownLittleElement
        {
            get { return downLittleElement; }
        }

        public static InputGesture DownLittleElementInputGesture
        {
            get
            {
                return DownLittleElement.InputGesture;
            }
        }
        public static string DownLittleElementInputGestureString
        {
            get
            {
                return DownLittleElement.GestrueKeyString;
            }
        }


        private static HotKey leftLittleElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.LeftLittleElement",
                        InputGesture = new KeyGesture(Key.Left, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey LeftLittleElement
        {
            get { return leftLittleElement; }
        }

        public static InputGesture LeftLittleElementInputGesture
        {
            get
            {
                return LeftLittleElement.InputGesture;
            }
        }

        public static string LeftLittleElementInputGestureString
        {
            get
            {
                return LeftLittleElement.GestrueKeyString;
            }
        }


        private static HotKey rightLittleElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.RightLittleElement",
                        InputGesture = new KeyGesture(Key.Right, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey RightLittleElement
        {
            get { return rightLittleElement; }
        }

        public static InputGesture RightLittleElementInputGesture
        {
            get
            {
                return RightLittleElement.InputGesture;
            }
        }

        public static string RightLittleElementInputGestureString
        {
            get
            {
                return RightLittleElement.GestrueKeyString;
            }
        }


        private static HotKey boldElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.BoldElement",
                        InputGesture = new KeyGesture(Key.B, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey BoldElement
        {
            get { return boldElement; }
        }

        public static InputGesture BoldElementInputGesture
        {
            get
            {
                return BoldElement.InputGesture;
            }
        }
        public static string BoldElementInputGestureString
        {
            get
            {
                return BoldElement.GestrueKeyString;
            }
        }


        private static HotKey italicsElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.ItalicsElement",
                        InputGesture = new KeyGesture(Key.I, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey ItalicsElement
        {
            get { return italicsElement; }
        }

        public static InputGesture ItalicsElementInputGesture
        {
            get
            {
                return ItalicsElement.InputGesture;
            }
        }
        public static string ItalicsElementInputGestureString
        {
            get
            {
                return ItalicsElement.GestrueKeyString;
            }
        }


        private static HotKey underLineElement =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.UnderLineElement",
                        InputGesture = new KeyGesture(Key.U, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey UnderLineElement
        {
            get { return underLineElement; }
        }

        public static InputGesture UnderLineElementInputGesture
        {
            get
            {
                return UnderLineElement.InputGesture;
            }
        }
        public static string UnderLineElementInputGestureString
        {
            get
            {
                return UnderLineElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// Bound to Control with T; its text is Ctrl+T.
        /// </summary>
        private static HotKey rotate90ClockwiseElement =
                   new HotKey
                   {
                       NameResourceKey = "HotKey.Rotate90ClockwiseElement",
                       InputGesture = new KeyGesture(Key.T, ModifierKeys.Control),
                       Command = null
                   };

        public static HotKey Rotate90ClockwiseElement
        {
            get { return rotate90ClockwiseElement; }
        }

        public static InputGesture Rotate90ClockwiseElementInputGesture
        {
            get
            {
                return Rotate90ClockwiseElement.InputGesture;
            }
        }
        public static string Rotate90ClockwiseElementInputGestureString
        {
            get
            {
                return Rotate90ClockwiseElement.GestrueKeyString;
            }
        }


        /// <summary>
        /// Control plus Tab, as opposed to the bare Tab of ChangeSelectedElement.
        /// </summary>
        private static HotKey changeSelectedLabel =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.ChangeSelectedLabel",
                        InputGesture = new KeyGesture(Key.Tab, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey ChangeSelectedLabel
        {
            get { return changeSelectedLabel; }
        }

        public static InputGesture ChangeSelectedLabelInputGesture
        {
            get
            {
                return ChangeSelectedLabel.InputGesture;
            }
        }
        public static string ChangeSelectedLabelInputGestureString
        {
            get
            {
                return ChangeSelectedLabel.GestrueKeyString;
            }
        }


        private static HotKey closeLabel =
                    new HotKey
                    {
                        NameResourceKey = "HotKey.CloseLabel",
                        InputGesture = new KeyGesture(Key.W, ModifierKeys.Control),
                        Command = null
                    };

        public static HotKey CloseLabel
        {
            get { return closeLabel; }
        }

        public static InputGesture CloseLabelInputGesture
        {
            get
            {
                return CloseLabel.InputGesture;
            }
        }
        public static string CloseLabelInputGestureString
        {
            get
            {
                return CloseLabel.GestrueKeyString;
            }
        }


        /// <summary>
        /// The list initializers read the properties, which return the private fields. They see
        /// built instances only because each field is declared above this point and static field
        /// initializers run in textual order. Moving a list above a HotKey field would put null in
        /// that slot. The list holds ten references to the shared instances, in the order written.
        /// </summary>
        private static List<HotKey> basicOperates =
            new List<HotKey>
            {
                NewLable,
                OpenLable,
                SaveLable,
                SaveAsLable,
                PrintLable,
                ZoomInDocument,
                ZoomOutDocument,
                ZoomAdaptDocument,
                HelpWindow,
                CloseWindow
            };

        /// <summary>
        /// Returns the mutable List itself, so adding, removing or reordering through this property
        /// changes the list for every caller.
        /// </summary>
        public static List<HotKey> BasicOperates
        {
            get { return basicOperates; }
        }


        /// <summary>
        /// Eight element-editing shortcuts in the order written; the same ordering and sharing
        /// rules as BasicOperates apply.
        /// </summary>
        private static List<HotKey> basicElementOperates =
            new List<HotKey>
            {
                CopyElement,
                PasteElement,
                CutElement,
                SelectAllElement,
                DeleteElement,
                UndoElement,
                RedoElement,
                ChangeSelectedElement
            };

        public static List<HotKey> BasicElementOperates
        {
            get { return basicElementOperates; }
        }


        /// <summary>
        /// Twelve entries: the bare arrows, the Control arrows, the three text-style keys and
        /// rotation. The comma after the last item is allowed by the collection initializer and
        /// adds nothing.
        /// </summary>
        private static List<HotKey> elementOperates =
            new List<HotKey>
            {
                UpElement,
                DownElement,
                LeftElement,
                RightElement,
                UpLittleElement,
                DownLittleElement,
                LeftLittleElement,
                RightLittleElement,
                BoldElement,
                ItalicsElement,
                UnderLineElement,
                Rotate90ClockwiseElement,
            };

        public static List<HotKey> ElementOperates
        {
            get { return elementOperates; }
        }


        /// <summary>
        /// Holds the two label shortcuts, Ctrl+Tab and Ctrl+W.
        /// </summary>
        private static List<HotKey> labelOperates =
            new List<HotKey>
            {
                ChangeSelectedLabel, CloseLabel
            };

        public static List<HotKey> LabelOperates
        {
            get { return labelOperates; }
        }
    }


    /// <summary>
    /// Describes one shortcut: a resource key for its name, the WPF gesture, a command, and an
    /// optional text override. Name, GestrueKeyString, GestrueKeys and GestrueKeysWithDelimiter are
    /// computed on each read from these settable properties, so none of them holds a stale value
    /// after a change.
    /// </summary>
    public class HotKey
    {
        /// <summary>
        /// Separator between modifiers and key in the converter output and in the custom strings
        /// built in HotKeysManager. GestrueKeys splits on it, so custom strings must use it for
        /// their parts to come apart.
        /// </summary>
        public const string MODIFIERS_DELIMITER = "+";
        /// <summary>
        /// The key converter places this comma before a gesture's display string, so
        /// GestrueKeyString cuts the text at the first comma to keep only the key part.
        /// </summary>
        public const string DISPLAYSTRING_SEPARATOR = ",";

        /// <summary>
        /// Created once and shared by every HotKey; each read of GestrueKeyString reuses them.
        /// </summary>
        private static readonly KeyGestureConverter keyConverter = new KeyGestureConverter();
        private static readonly MouseGestureConverter mouseConverter = new MouseGestureConverter();

        /// <summary>
        /// Read by Name and passed to ResourceUtil.GetString. Each definition in HotKeysManager
        /// uses HotKey. followed by its property name.
        /// </summary>
        public string NameResourceKey
        {
            get;
            set;
        }

        /// <summary>
        /// Any InputGesture can be stored, but GestrueKeyString converts only KeyGesture and
        /// MouseGesture and gives an empty string for other types.
        /// </summary>
        public InputGesture InputGesture
        {
            get;
            set;
        }

        /// <summary>
        /// Not read by any member of this class.
        /// </summary>
        public ICommand Command
        {
            get;
            set;
        }

        /// <summary>
        /// Null when no resource key is set; otherwise ResourceUtil is queried again on every read,
        /// with no caching.
        /// </summary>
        public string Name
        {
            get
            {
                if (NameResourceKey == null)
                    return null;

                return ResourceUtil.GetString(NameResourceKey);
            }
        }

        /// <summary>
        /// The checks run in a fixed order. The custom flag wins even when InputGesture is null. A
        /// null gesture then yields null. KeyGesture and MouseGesture are converted, and any other
        /// gesture type yields an empty string. So null means there is no text source, while empty
        /// means a gesture whose text is blank.
        /// </summary>
        public string GestrueKeyString
        {
            get
            {
                // When the flag is set, the custom string is returned as it is, which is null if
                // CustomGestrueKeyString was never assigned.
                if (IsUseCustomGestrueKeyString)
                    return CustomGestrueKeyString;

                if (InputGesture == null)
                    return null;

                if (InputGesture is KeyGesture)
                {
                    KeyGesture keyGesture = InputGesture as KeyGesture;
                    // The converter text names the modifiers, the delimiter and the key, for
                    // example Ctrl+N for Key.N with Control. It is followed by a comma and the
                    // display string when the gesture has one.
                    string keyString = keyConverter.ConvertToString(keyGesture);

                    // Blank converter output becomes an empty string, which GestrueKeys turns into
                    // an empty list rather than null.
                    if (string.IsNullOrWhiteSpace(keyString))
                        return string.Empty;

                    // Keeps only the part before the first comma. For Ctrl+N,New the index is 6
                    // and Substring(0, 6) gives Ctrl+N; with no comma the index is -1 and the
                    // whole text is returned.
                    int index = keyString.IndexOf(DISPLAYSTRING_SEPARATOR);
                    if (index >= 0)
                        return keyString.Substring(0, index);
                    else
                        return keyString;
                }

                // Mouse converter text is returned without the comma trimming applied to keys.
                // Every mouse gesture as defined in HotKeysManager sets the custom flag, so those
                // definitions return earlier and do not reach this branch.
                if (InputGesture is MouseGesture)
                {
                    MouseGesture mouseGesture = InputGesture as MouseGesture;
                    string keyString = mouseConverter.ConvertToString(mouseGesture);

                    if (string.IsNullOrWhiteSpace(keyString))
                        return string.Empty;

                    else
                        return keyString;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Splits the display text into its parts, so Ctrl+Shift+S becomes Ctrl, Shift and S. A
        /// null text gives null, blank text gives the empty list created first, and any other text
        /// gives a new list from the split.
        /// </summary>
        public List<string> GestrueKeys
        {
            get
            {
                List<string> result = new List<string>();
                string text = GestrueKeyString;

                if (text == null)
                    return null;

                if (string.IsNullOrWhiteSpace(text))
                    return result;

                // Each character of the delimiter becomes its own separator, so a multi-character
                // delimiter would split on every one of its characters. RemoveEmptyEntries drops
                // the blanks that leading, trailing or doubled delimiters would otherwise leave.
                char[] separators = MODIFIERS_DELIMITER.ToCharArray();

                return text.Split(separators, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>
        /// Rebuilds the parts with the delimiter between them, so Ctrl, Shift, S becomes Ctrl, +,
        /// Shift, +, S. Null from GestrueKeys is passed on as null, and an empty list stays empty.
        /// </summary>
        public List<string> GestrueKeysWithDelimiter
        {
            get
            {
                var keys = GestrueKeys;
                if (keys == null)
                    return null;

                List<string> result = new List<string>();
                foreach (var key in keys)
                {
                    // A delimiter is added only once the list already holds a key, so none comes
                    // first or last; a single key such as F1 gives a one-item list.
                    if (result.Count > 0)
                        result.Add(MODIFIERS_DELIMITER.ToString());

                    result.Add(key);
                }

                return result;
            }
        }

        /// <summary>
        /// When true, GestrueKeyString returns CustomGestrueKeyString and ignores InputGesture.
        /// HotKeysManager sets both properties together for each of its mouse gestures.
        /// </summary>
        public bool IsUseCustomGestrueKeyString
        {
            get;
            set;
        }

        /// <summary>
        /// Read only when IsUseCustomGestrueKeyString is true. Its parts must be joined with
        /// MODIFIERS_DELIMITER for GestrueKeys to split them apart.
        /// </summary>
        public string CustomGestrueKeyString
        {
            get;
            set;
        }
    }
}
