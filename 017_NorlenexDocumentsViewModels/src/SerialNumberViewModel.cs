/*
 * Shows a serial number that changes from page to page. The value starts at a number or a single
 * letter, moves by a step (the interval) on each page, and sits between a prefix and a suffix.
 * Text asks GetSerialValue for the value at the parent's current page index. PageCount works out
 * how many steps fit between start and end, and AutoWidth sizes the element to fit the value on
 * the last page. Each setter writes to the SerialNumber model and then raises Text and PageCount,
 * because both are computed from the same fields. Switching to a letter format, or from a letter
 * format to a number format, resets start and end.
 */
using Norlenex.Documents.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Norlenex.Documents.ViewModels
{
    public class SerialNumberViewModel : TextElementViewModel
    {
        public SerialNumberViewModel(SerialNumber serialNumber, DocumentViewModel parent)
            : base(serialNumber, parent)
        {
            // Model is assigned before the current values are saved, because GetCurrentValues
            // below returns null while Model is null.
            this.Model = serialNumber;
            this.SaveCurrentValues();
            this.IsInputMethodEnabled = false;
            // Height is only recomputed when there is something to measure and a positive width to
            // wrap it in.
            if (!String.IsNullOrEmpty(Text) && Width > 0)
            {
                AutoHeight();
            }
        }

        private SerialNumber _model;
        public SerialNumber Model
        {
            get { return _model; }
            protected set
            {
                // Setting the same model again does nothing; a different model re-raises every
                // property that reads from it.
                if (Object.Equals(_model, value))
                {
                    return;
                }

                _model = value;
                OnPropertyChanged("Prefix");
                OnPropertyChanged("Text");
                OnPropertyChanged("Suffix");
                OnPropertyChanged("StartNumber");
                OnPropertyChanged("PageCount");
                OnPropertyChanged("EndNumber");
                OnPropertyChanged("Interval");
                OnPropertyChanged("Format");
                OnPropertyChanged("Model");
            }
        }

        public string Prefix
        {
            get { return Model.Prefix; }
            set
            {
                if (Model.Prefix != value)
                {
                    Model.Prefix = value;
                    this.OnPropertyChanged(() => Prefix);
                    this.OnPropertyChanged(() => Text);
                    OnTextChanged();
                }
                
                // These notifications fire on every set, even an unchanged value, so bound views
                // re-read the stored value.
                OnPropertyChanged("Text");
                OnPropertyChanged("Prefix");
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
                    this.OnPropertyChanged(() => Suffix);
                    this.OnPropertyChanged(() => Text);
                    OnTextChanged();
                }

                OnPropertyChanged("Text");
                OnPropertyChanged("Suffix");
            }
        }

        /// <summary>
        /// Empty input on either side returns false, so validation treats it as not out of order.
        /// Numeric formats compare parsed integers, and text that fails to parse counts as 0.
        /// Letter formats compare only the first characters in upper case, so "b" against "A"
        /// compares 'B'(66) with 'A'(65) and returns true.
        /// </summary>
        protected bool IsBigger(string value1, string value2)
        {
            if (String.IsNullOrEmpty(value1) || String.IsNullOrEmpty(value2))
            {
                return false;
            }
            if (IsNumberFormat(Format))
            {
                int sv1 = 0;
                Int32.TryParse(value1, out sv1);

                int ev2 = 0;
                Int32.TryParse(value2, out ev2);
                return sv1 > ev2;
            }

            return value1.ToUpper().First() > value2.ToUpper().First();
        }

        public string StartNumber
        {
            // With no model, the getter falls back to "1".
            get { return Model?.StartNumber ?? "1"; }
            set
            {
                if (Model.StartNumber != value)
                {
                    // Invalid values are dropped without a message; only a start that comes after
                    // the end shows a toast.
                    if (IsValidNumber(value))
                    {
                        // For example, with the Number format, start "5" against end "3" is
                        // rejected, and the model keeps its old start.
                        if (IsBigger(value, EndNumber))
                        {
                            ToastUtil.ShowInformation(ResourceUtil.GetString("SerialNumber.Toast.StartValueCoundNotBiggerThanEndValue"), null, 60);
                        }
                        else
                        {
                            Model.StartNumber = value;
                            this.OnPropertyChanged(() => StartNumber);
                            OnSerialRangeChanged();
                        } 
                    }
                }
                // These are raised even when the value was rejected, so a bound editor shows the
                // stored start again.
                OnPropertyChanged("Text");
                OnPropertyChanged("PageCount");
                OnPropertyChanged("StartNumber");
            }
        }

        public string EndNumber
        {
            get { return Model?.EndNumber ?? "1"; }
            set
            {
                if (Model.EndNumber != value)
                {
                    if (IsValidNumber(value))
                    {
                        // This is the same order check as for StartNumber, from the other side:
                        // the end may not come before the current start.
                        if (IsBigger(StartNumber, value))
                        {
                            ToastUtil.ShowInformation(ResourceUtil.GetString("SerialNumber.Toast.EndValueCoundNotSmallerThanStartValue"), null, 60);
                        }
                        else
                        {
                            Model.EndNumber = value;
                            this.OnPropertyChanged(() => EndNumber);
                            OnSerialRangeChanged();
                        } 
                    }
                }
                OnPropertyChanged("Text");
                OnPropertyChanged("PageCount");
                OnPropertyChanged("EndNumber");
            }
        }

        protected override void OnTextChanged()
        {
            // Width is computed first, because AutoHeight depends on the width it wraps the text
            // to.
            AutoWidth();
            AutoHeight();
        }

        protected override void AutoWidth()
        {
            // The element is sized to the value on the last page, and "1" stands in when that
            // value is empty.
            string text = GetSerialValue(GetLastPageIndex());
            if(String.IsNullOrEmpty(text))
            {
                text = "1";
            }
            
            // When the width may not be updated, GetAutoWidth is used; otherwise the measured
            // width of the text is used.
            if (!CanUpdateWidth)
            {
                Width = GetAutoWidth(text);
                return;
            }
            if (!_IsWidthBase)
            {
                Width = GetTextActualWidth(text);
            }
        }

        private readonly bool _IsWidthBase;

        /// <summary>
        /// Start, end, interval and format all change the value on each page and the number of
        /// pages, so all of them go through here.
        /// </summary>
        private void OnSerialRangeChanged()
        {
            this.OnPropertyChanged(() => Text);
            this.OnPropertyChanged(() => PageCount);
            OnTextChanged();
        }

        /// <summary>
        /// Numeric formats accept only integers from 0 to 999, so "1000", "-1" and "2.5" fail.
        /// Letter formats accept empty text or exactly one ASCII letter, in either case, whichever
        /// letter format is selected.
        /// </summary>
        protected bool IsValidNumber(string value)
        {
            if (IsNumberFormat(Format))
            {
                int sv = 0;
                var ret = Int32.TryParse(value, out sv);
                if (ret && sv >= 0 && sv < 1000)
                {
                    return true;
                }

                return false;
            }
            else
            {
                if (String.IsNullOrEmpty(value)) return true;
                if (value.Length > 1) return false;
                if (value[0] >= 'a' && value[0] <= 'z' || value[0] >= 'A' && value[0] <= 'Z') return true;
                return false;
            }
        }

        public int Interval
        {
            // The getter never returns less than 1, even if the model holds 0 or a negative
            // number. This keeps the division in PageCount and the step in GetSerialValue from
            // being zero.
            get { return Math.Max(1, Model?.Interval ?? 1); }
            set
            {
                // The raw value is stored as given; only reads are clamped.
                if (Model.Interval != value)
                {
                    Model.Interval = value;
                    this.OnPropertyChanged(() => Interval);
                    OnSerialRangeChanged();
                }

                OnPropertyChanged("Text");
                OnPropertyChanged("PageCount");
                OnPropertyChanged("Interval");
            }
        }


        /// <summary>
        /// A static list of the five formats in a fixed order, shared by all instances.
        /// </summary>
        public List<SerialNumberFormat> Formats
        {
            get
            {
                return _formats;
            }
        }
        
        private bool IsNumberFormat(SerialNumberFormat format)
        {
            return format == SerialNumberFormat.Number || format == SerialNumberFormat.TwoDigits || format == SerialNumberFormat.ThreeDigits;
        }

        public SerialNumberFormat Format
        {
            get
            {
                return Model?.Format ?? SerialNumberFormat.Number;
            }
            set
            {
                if (Model.Format != value)
                {
                    var old = Model.Format;

                    // The model's format is set before the reset, so the StartNumber and EndNumber
                    // notifications that follow are read against the new format.
                    Model.Format = value;

                    // The condition holds when the format switches between number and letter
                    // kinds, or when the new format is a letter. Number to TwoDigits keeps the
                    // range. Number to CapitalLetter sets "A" to "C". LowercaseLetter to
                    // CapitalLetter also resets to "A" to "C".
                    if (IsNumberFormat(old) != IsNumberFormat(value) || !IsNumberFormat(value))
                    {
                        if (IsNumberFormat(value))
                        {
                            Model.StartNumber = "1";
                            Model.EndNumber = "3";
                            this.OnPropertyChanged(() => StartNumber);
                            this.OnPropertyChanged(() => EndNumber);
                        }
                        else
                        {
                            Model.StartNumber = "a";
                            Model.EndNumber = "c";

                            if (value == SerialNumberFormat.CapitalLetter)
                            {
                                Model.StartNumber = Model.StartNumber.ToUpper();
                                Model.EndNumber = Model.EndNumber.ToUpper();
                            }
                         
                            this.OnPropertyChanged(() => StartNumber);
                            this.OnPropertyChanged(() => EndNumber);
                        }
                    }

                    this.OnPropertyChanged(() => Format);
                    OnSerialRangeChanged();
                }
                
              
                OnPropertyChanged("Text");
                OnPropertyChanged("PageCount");
                OnPropertyChanged("Format");
            }
        }

        public override string Text
        {
            get
            {
                // The page shown is the parent's ActualPageIndex, or page 0 when there is no
                // parent.
                return GetSerialValue(Parent != null ? Parent.ActualPageIndex : 0);
            }
        }

        private int GetLastPageIndex()
        {
            // PageCount is at least 1, so this index is at least 0.
            return Math.Max(0, PageCount - 1);
        }

        /// <summary>
        /// Counts the steps from start to end inclusive, rounded up. Abs makes direction
        /// irrelevant. For example, numbers 1 to 10 with interval 3 give ceil(10/3)=4 pages (1, 4,
        /// 7, 10), and letters a to z with interval 5 give ceil(26/5)=6.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (String.IsNullOrWhiteSpace(StartNumber) || String.IsNullOrWhiteSpace(EndNumber))
                {
                    return 1;
                }

                if (Format == SerialNumberFormat.CapitalLetter || Format == SerialNumberFormat.LowercaseLetter)
                {
                    char start = StartNumber.ToUpper().First();
                    double progress = Convert.ToDouble(Math.Abs(EndNumber.ToUpper().First() - start) + 1);
                    double interval = Convert.ToDouble(Interval);
                    return Math.Max(1, (int)Math.Ceiling(progress / interval));
                }
                else
                {
                    int start = 0;
                    // A value that does not parse is treated as 0.
                    Int32.TryParse(StartNumber, out start);
                    int end = 0;
                    Int32.TryParse(EndNumber, out end);
                    double progress = Convert.ToDouble(Math.Abs(end - start) + 1);
                    double interval = Convert.ToDouble(Interval);
                    return Math.Max(1, (int)Math.Ceiling(progress / interval));
                }
            }
        }

        /// <summary>
        /// Returns the value for one page. The result is not limited to the end value: a page index
        /// past PageCount keeps stepping. For example, start 'a' with interval 2 gives 'c' on page
        /// 1 and 'e' on page 2.
        /// </summary>
        protected string GetSerialValue(int pageIndex)
        {
            if (Model == null)
            {
                return null;
            }

            // A missing start or end gives the prefix and suffix joined by a space.
            if (String.IsNullOrWhiteSpace(StartNumber) || String.IsNullOrWhiteSpace(EndNumber))
            {
                return Prefix + " " + Suffix;
            }
            if (pageIndex < 0)
            {
                pageIndex = 0;
            }

            if (Format == SerialNumberFormat.CapitalLetter || Format == SerialNumberFormat.LowercaseLetter)
            {
                char start = StartNumber.First();
                char end = EndNumber.First();

                // The case of the stored letters is forced to match the format, whatever case the
                // model holds.
                if (Format == SerialNumberFormat.CapitalLetter)
                {
                    start = Char.ToUpperInvariant(start);
                    end = Char.ToUpperInvariant(end);
                }
                else
                {
                    start = Char.ToLowerInvariant(start);
                    end = Char.ToLowerInvariant(end);
                }

                char now;
                // When the end comes before the start, the sequence counts down, so z to x yields
                // z, y, x.
                if(end < start)
                {
                    now = (char)(start - pageIndex * Interval);
                }
                else
                {
                    now = (char)(start + pageIndex * Interval);
                }

                return Prefix + now.ToString() + Suffix;
            }
            else
            {
                int start = 0;
                Int32.TryParse(StartNumber, out start);
                int end = 0;
                Int32.TryParse(EndNumber, out end);

                string now;
                if(end < start)
                {
                    now = (start - pageIndex * Interval).ToString();
                }
                else
                {
                    now = (start + pageIndex * Interval).ToString();
                }

                // TwoDigits pads to two characters, so 5 becomes "05" and 12 stays as it is.
                if (Format == SerialNumberFormat.TwoDigits)
                {
                    if(now.Length < 2)
                    {
                        now = "0" + now;
                    }
                }
                else if( Format == SerialNumberFormat.ThreeDigits)
                {
                    // ThreeDigits pads to three characters, so 7 becomes "007" and 42 becomes
                    // "042".
                    if(now.Length < 2)
                    {
                        now = "00" + now;
                    }
                    else if(now.Length < 3)
                    {
                        now = "0" + now;
                    }
                }
                return Prefix + now + Suffix;
            }
        }

        /// <summary>
        /// Adds the serial settings, keyed by their property names, on top of the base element's
        /// values. Returns null when no model is set.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            if (Model == null)
            {
                return null;
            }

            var dic = base.GetCurrentValues();
            dic[nameof(Prefix)] = Prefix;
            dic[nameof(Suffix)] = Suffix;
            dic["StartNumber"] = StartNumber;
            dic["EndNumber"] = EndNumber;
            dic["Interval"] = Interval;
            dic["Format"] = Format;

            return dic;
        }

        private static List<SerialNumberFormat> _formats = new List<SerialNumberFormat>
            {
                SerialNumberFormat.Number,
                SerialNumberFormat.TwoDigits,
                SerialNumberFormat.ThreeDigits,
                SerialNumberFormat.LowercaseLetter,
                SerialNumberFormat.CapitalLetter,
            };
    }
}
