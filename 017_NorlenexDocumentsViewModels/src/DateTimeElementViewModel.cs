/*
 * Presents a date-time document element to the view, exposing its mode, its formats and its stored
 * date and time strings, and computing the text it shows. In Automatic mode a one-second
 * DispatcherTimer re-raises DisplayDateTime so the text follows the clock. In Custom mode the
 * display is built from the stored Date and Time strings, which the DateTimeType setter fills when
 * the mode changes to Custom. The string "0" marks an absent date or time part throughout. The
 * static GetFormat overloads turn the format enums into patterns passed to
 * Utils.DateTimeFormatUtil, both for the live clock and for the frozen Custom strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Norlenex.Documents;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.Elements.SPCs;
using Norlenex.Documents.Elements.Globals;
using System.Windows;
using Norlenex.Documents.ViewModels;
using WPF.Controls;
using Norlenex.Codes;

namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// 日期时间元素视图模型
    /// </summary>
    public class DateTimeElementViewModel : TextElementViewModel
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="element">日期时间元素</param>
        /// <param name="owner">所有者</param>
        public DateTimeElementViewModel(DateTimeElement element, DocumentViewModel owner)
            : base(element, owner)
        { 
            // Model is set before anything reads it: the property getters below dereference Model
            // without a null check, and GetCurrentValues adds the date and time fields only once
            // Model is non-null.
            this.Model = element;
            this.SaveCurrentValues();
            // In Automatic mode the timer re-raises DisplayDateTime once a second so bound views
            // pick up the current clock, and it also raises the visual-changed event.
            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Tick += (sender, e) =>
            {
                // Ticks are skipped while a format setter has set the flag, so a tick does not
                // report a half-applied format.
                if (_isUpdatingFormat)
                {
                    return;
                }
                this.OnPropertyChanged(() => DisplayDateTime);
                this.RaiseVisualChangedEvent();
            };

            // Here the timer starts only for elements created in Automatic mode; later mode
            // changes switch it through Timer.IsEnabled in the DateTimeType setter.
            if (this.Model.DateTimeType == DateTimeType.Automatic)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// The field initializer creates the timer, so it exists before the constructor body
        /// attaches its Tick handler; Dispose stops it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// 获取对象元素
        /// </summary>
        public DateTimeElement Model
        {
            get { return _model; }
            // The setter is private and only the constructor assigns it; it notifies every wrapper
            // property because all of them read through Model.
            private set
            {
                if (Equals(_model, value))
                {
                    return;
                }
                _model = value;
                this.OnPropertyChanged("DateTimeType");
                this.OnPropertyChanged("DateFormat");
                this.OnPropertyChanged("DisplayDateTime");
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("TimeFormat");
                this.OnPropertyChanged("Date");
                this.OnPropertyChanged("Time");
                this.OnPropertyChanged("Model");
            }
        }
        private DateTimeElement _model;
        /// <summary>
        /// Extends the base snapshot with the five date-time settings, stored under their property
        /// names; with a null Model only the base values are returned.
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            Dictionary<string, object> dict = base.GetCurrentValues();
            if (this.Model == null) return dict;

            dict["TimeFormat"] = this.Model.TimeFormat;
            dict["DateFormat"] = this.Model.DateFormat;
            dict["Date"] = this.Model.Date;
            dict["Time"] = this.Model.Time;
            dict["DateTimeType"] = this.Model.DateTimeType;
            return dict;
        }
        public override bool CanAntiWhite()
        {
            return true;
        }
        /// <summary>
        /// 日期/时间
        /// </summary>
        public DateTimeType DateTimeType
        {
            get { return Model.DateTimeType; }
            set
            {
                if (Model.DateTimeType != value)
                {
                    Model.DateTimeType = value;
                    this.OnPropertyChanged(() => DateTimeType);
                    // Switching to Automatic clears the stored strings to the "0" marker, which
                    // DisplayDateTime treats as empty, and lets the timer drive the text.
                    if (value == DateTimeType.Automatic)
                    {
                        Date = "0";
                        Time = "0";
                        Timer.IsEnabled = true;
                    }
                    else
                    {

                        // Switching to Custom freezes the current moment: each part is formatted
                        // once with its own format and stored, or set to "0" when its format is
                        // None. For example, with DateFormat.yyyy_MM_dd and TimeFormat.None, Date
                        // gets a yyyy-MM-dd string and Time gets "0".
                        DateTime d = DateTime.Now;
                        if (DateFormat != DateFormat.None)
                        {
                                Date = Utils.DateTimeFormatUtil.Format(d, GetFormat(DateFormat));
                        }
                        else
                        {
                            Date = "0";
                        }
                        if (TimeFormat != TimeFormat.None)
                        {
                                Time = Utils.DateTimeFormatUtil.Format(d, GetFormat(TimeFormat));
                        }
                        else
                        {
                            Time = "0";
                        }

                        Timer.IsEnabled = false;
                    }
                    this.OnPropertyChanged(() => DisplayDateTime);
                }
                // Raised even when the value did not change.
                this.OnPropertyChanged("DateTimeType");
            }
        }

        /// <summary>
        /// 日期格式
        /// </summary>
        public DateFormat DateFormat
        {
            get { return Model.DateFormat; }
            set
            {
                if (Model.DateFormat != value)
                {
                    // The flag brackets the model write and its notification, so the timer tick
                    // skips that window; AutoWidth and AutoHeight run only after the flag is
                    // cleared, and only when the format actually changed.
                    this._isUpdatingFormat = true;
                    Model.DateFormat = value;
                    this.OnPropertyChanged(() => DateFormat);
                    this._isUpdatingFormat = false;
                    AutoWidth();
                    AutoHeight();
                }
                // These notifications fire even when the value is unchanged. In Custom mode a
                // format change does not reformat the stored Date string; there the format matters
                // only through the both-None check in DisplayDateTime.
                this.OnPropertyChanged("DisplayDateTime");
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("DateFormat");
            }
        }

        /// <summary>
        /// 时间格式
        /// </summary>
        public TimeFormat TimeFormat
        {
            get { return Model.TimeFormat; }
            set
            {
                if (Model.TimeFormat != value)
                {
                    // Same sequence as DateFormat: the flag is set around the model write, then
                    // the size methods run, then the notifications are raised unconditionally.
                    this._isUpdatingFormat = true;
                    Model.TimeFormat = value;
                    this.OnPropertyChanged(() => TimeFormat);

                    this._isUpdatingFormat = false;
                    AutoWidth();
                    AutoHeight();
                }
                this.OnPropertyChanged("DisplayDateTime");
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("TimeFormat");
            }
        }

        /// <summary>
        /// 日期
        /// </summary>
        public string Date
        {
            get { return Model.Date; }
            set
            {
                // In Custom mode Date and Time hold ready-to-show text, or "0" when that part is
                // absent.
                if (Model.Date != value)
                {
                    Model.Date = value;
                    this.OnPropertyChanged(() => Date);
                    this.OnPropertyChanged(() => DisplayDateTime);
                }
                this.OnPropertyChanged("DisplayDateTime");
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// 时间
        /// </summary>
        public string Time
        {
            get { return Model.Time; }
            set
            {
                if (Model.Time != value)
                {
                    Model.Time = value;
                    this.OnPropertyChanged(() => Time);
                    this.OnPropertyChanged(() => DisplayDateTime);
                }
                this.OnPropertyChanged("DisplayDateTime");
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("Time");
            }
        }

        /// <summary>
        /// Static lists shared by every instance; the date and time lists start with None, the
        /// value that drops that part from the display.
        /// </summary>
        static List<DateFormat> _dateFormats = new List<DateFormat>() {  DateFormat.None,  DateFormat.yyyy年MM月dd日, DateFormat.yyyy年MM月, DateFormat.MM月dd日,DateFormat.yyyy_MM_dd, DateFormat.yyyy_MM, DateFormat.MM_dd,DateFormat.yyyy_MM_dd_, DateFormat.yyyy_MM_, DateFormat.MM_dd_ };
        /// <summary>
        /// 获取日期格式数组
        /// </summary>
        public static List<DateFormat> DateFormats
        {
            get { return _dateFormats; }
        }
        static List<TimeFormat> _timeFormats = new List<TimeFormat>() { TimeFormat.None, TimeFormat.HH_mm_ss, TimeFormat.HH_mm, TimeFormat.mm_ss };
        /// <summary>
        /// 获取时间格式数组
        /// </summary>
        public static List<TimeFormat> TimeFormats
        {
            get { return _timeFormats; }
        }

        static List<DateTimeType> _dateTimeTypes = new List<DateTimeType>() { DateTimeType.Automatic, DateTimeType.Custom };
        /// <summary>
        /// 获取日期时间类型数组
        /// </summary>
        public static List<DateTimeType> DateTimeTypes
        {
            get { return _dateTimeTypes; }
        }

        /// <summary>
        /// 获取显示日期时间
        /// </summary>
        public string DisplayDateTime
        {
            get
            {
                // With both formats None the result is empty, even in Custom mode and whatever
                // Date and Time hold.
                if (DateFormat == DateFormat.None && TimeFormat == TimeFormat.None)
                {
                    return string.Empty;
                }
                if (Model.DateTimeType == DateTimeType.Automatic)
                {
                    // Automatic mode formats the current time on each read; for example,
                    // DateFormat.MM_dd with TimeFormat.HH_mm gives the pattern "MM-dd HH:mm".
                    string format = GetFormat(DateFormat, TimeFormat);
                    return Utils.DateTimeFormatUtil.Format(DateTime.Now, format);
                }
                else
                {
                    string text = string.Empty;
                    // index records whether a date was added, so the separating space is written
                    // only when both parts are present; a blank or "0" part counts as absent.
                    int index = 0;
                    if (!string.IsNullOrWhiteSpace(Date) && Date != "0")
                    {
                        text += Date;
                        index++;
                    }
                    if (!string.IsNullOrWhiteSpace(Time) && Time != "0")
                    {
                        if (index > 0)
                        {
                            text += " ";
                        }
                        text += Time;
                    }
                    return text;
                }
            }
        }

        /// <summary>
        /// 获取显示文本
        /// </summary>
        public override string Text
        {
            get
            {
                // Returns null rather than an empty string when no Model is set.
                if (Model == null) return null;
                return DisplayDateTime;
            }
        }

        private static string GetYearName()
        {
            // The year, month and day unit names come from localized resources and are placed
            // between the specifiers for the three unit-style date formats.
            return Utils.ResourceUtil.GetString("DateTime.Year");
        }
        private static string GetMonthName()
        {
            return Utils.ResourceUtil.GetString("DateTime.Month");
        }
        private static string GetDayName()
        {
            return Utils.ResourceUtil.GetString("DateTime.Day");
        }
        /// <summary>
        /// 获取日期元素
        /// </summary>
        /// <param name="dateFormat"></param>
        /// <returns></returns>
        public static string GetFormat(DateFormat dateFormat)
        {
            string dateTimeFormat = string.Empty;
            switch (dateFormat)
            {
                case DateFormat.yyyy年MM月dd日:
                    dateTimeFormat += string.Format("yyyy{0}MM{1}dd{2}", GetYearName(), GetMonthName(), GetDayName());
                    break;
                case DateFormat.yyyy年MM月:
                    dateTimeFormat += string.Format("yyyy{0}MM{1}", GetYearName(), GetMonthName());
                    break;
                case DateFormat.MM月dd日:
                    dateTimeFormat += string.Format("MM{0}dd{1}", GetMonthName(), GetDayName());
                    break;
                case DateFormat.yyyy_MM_dd:
                    dateTimeFormat += ("yyyy-MM-dd");
                    break;
                case DateFormat.yyyy_MM:
                    dateTimeFormat += ("yyyy-MM");
                    break;
                case DateFormat.MM_dd:
                    dateTimeFormat += ("MM-dd");
                    break;
                case DateFormat.yyyy_MM_dd_:
                    dateTimeFormat += ("yyyy/MM/dd");
                    break;
                case DateFormat.yyyy_MM_:
                    dateTimeFormat += ("yyyy/MM");
                    break;
                case DateFormat.MM_dd_:
                    dateTimeFormat += ("MM/dd");
                    break;
                // None and any unlisted value give an empty format string.
                case DateFormat.None:
                default:
                    break;
            }
            return dateTimeFormat;
        }

        /// <summary>
        /// 获取时间元素
        /// </summary>
        /// <param name="timeFormat"></param>
        /// <returns></returns>
        public static string GetFormat(TimeFormat timeFormat)
        {
            string dateTimeFormat = string.Empty;
            switch (timeFormat)
            {
                case TimeFormat.HH_mm_ss:
                    dateTimeFormat += ("HH:mm:ss");
                    break;
                case TimeFormat.HH_mm:
                    dateTimeFormat += ("HH:mm");
                    break;
                case TimeFormat.mm_ss:
                    dateTimeFormat += ("mm:ss");
                    break;
                case TimeFormat.None:
                default:
                    break;
            }
            return dateTimeFormat;
        }
        /// <summary>
        /// 获取日期时间格式
        /// </summary>
        /// <param name="dateFormat"></param>
        /// <param name="timeFormat"></param>
        /// <returns></returns>
        public static string GetFormat(DateFormat dateFormat, TimeFormat timeFormat)
        {
            // The space is always appended, and Trim removes it when either part is empty:
            // yyyy_MM_dd with None gives "yyyy-MM-dd ", trimmed to "yyyy-MM-dd", and None with
            // HH_mm gives " HH:mm", trimmed to "HH:mm".
            string dateString = GetFormat(dateFormat) + " ";
            string timeString = GetFormat(timeFormat);
            return (dateString + timeString).Trim();
        }

        /// <summary>
        /// 是否有编辑模式
        /// </summary>
        public override bool HasEditMode
        {
            get { return false; }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The timer is stopped after base disposal; otherwise its Tick handler would keep
            // raising notifications for this instance.
            if (Timer != null)
            {
                Timer.Stop();
            }
        }

        /// <summary>
        /// True only while a DateFormat or TimeFormat setter is writing the new format and raising
        /// its change notification.
        /// </summary>
        private bool _isUpdatingFormat = false;
    }
}
