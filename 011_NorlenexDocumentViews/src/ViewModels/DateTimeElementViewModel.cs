/*
 * Presents a date/time document element as read-only text that is either the live current time or
 * stored date and time strings. In Now mode a one-second DispatcherTimer raises change
 * notifications, so DisplayDateTime re-reads DateTime.Now on each tick. In Custom mode the model's
 * Date and Time strings are joined, and "0" marks a part that is absent. Changing a format in
 * Custom mode reads the stored string by the old format's fixed character positions and writes it
 * again in the new format. The _isUpdatingFormat flag silences timer ticks while a format setter
 * is partway through its notifications.
 */
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Norlenex.Document.Views.DateTimes;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.DateTimes;
using norlenex.util;
using System;
using System.Collections.Generic;
using System.Text;
using Avalonia.Threading;

namespace Norlenex.Document.Views.ViewModels
{
    public class DateTimeElementViewModel : TextElementViewModel
    {
        /// <summary>
        /// Ticks once a second. It is started here only when the element is already in Now mode,
        /// turned on or off through IsEnabled by the DateTimeType setter, and stopped in Dispose.
        /// </summary>
        private DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// True only between the start and end of the DateFormat and TimeFormat setters, so
        /// Timer_Tick does not refresh the display in the middle of a format change.
        /// </summary>
        private bool _isUpdatingFormat;

        public DateTimeElementViewModel(DateTimeElement element, DocumentViewModel owner) : base(element, owner)
        {
            // GetCurrentValues returns only the base values while Model is null, so Model must be
            // set before SaveCurrentValues records the starting state.
            this.Model = element;
            this.SaveCurrentValues();

            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Tick += Timer_Tick;
            if (Model.DateTimeType == DateTimeType.Now)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Raises no model change. It only tells bindings to re-read DisplayDateTime, which in Now
        /// mode formats DateTime.Now again.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_isUpdatingFormat)
            {
                return;
            }

            OnPropertyChanged(nameof(DisplayDateTime));
            RaiseVisualChangedEvent();
        }

        public DateTimeElement Model { get; private set; }

        /// <summary>
        /// 获取当前模型属性值
        /// </summary>
        public override Dictionary<string, object> GetCurrentValues()
        {
            // Adds the five date/time keys to the base values. Their names match the properties
            // that OnPropertyChanged reports.
            var values = base.GetCurrentValues();
            if (Model == null)
            {
                return values;
            }

            values["TimeFormat"] = Model.TimeFormat;
            values["DateFormat"] = Model.DateFormat;
            values["Date"] = Model.Date;
            values["Time"] = Model.Time;
            values["DateTimeType"] = Model.DateTimeType;

            return values;
        }

        public override bool CanAntiWhite()
        {
            return true;
        }

        /// <summary>
        /// 日期类型
        /// </summary>
        public DateTimeType DateTimeType
        {
            get { return Model.DateTimeType; }
            set
            {
                if (Model.DateTimeType != value)
                {
                    Model.DateTimeType = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(DateTimeType));
                    OnPropertyChanged(nameof(IsCustomDateTime));
                    // Now mode ignores the stored strings, so both are reset to the "0" marker and
                    // the timer keeps the display current.
                    if (value == DateTimeType.Now)
                    {
                        Date = "0";
                        Time = "0";
                        Timer.IsEnabled = true;
                    }
                    else
                    {
                        // Switching to Custom freezes the present moment into strings, using only
                        // the part of the format that is set. For example, TimeFormat HHmm at 9:05
                        // stores "09:05", and a part whose format is None stores "0".
                        var now = DateTime.Now;
                        if (DateFormat != DateFormat.None)
                        {
                            Date = now.ToString(GetFormat(DateFormat));
                        }
                        else
                        {
                            Date = "0";
                        }

                        if (TimeFormat != TimeFormat.None)
                        {
                            Time = now.ToString(GetFormat(TimeFormat));
                        }
                        else
                        {
                            Time = "0";
                        }
                        // A frozen value needs no refresh, so ticks stop.
                        Timer.IsEnabled = false;
                    }

                    OnPropertyChanged(nameof(DisplayDateTime));
                }
            }
        }

        public bool IsCustomDateTime => Model.DateTimeType == DateTimeType.Custom;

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
                    // The old format has to be captured before the model changes, because
                    // BuildFormattedDate parses the stored Date by the old format's layout.
                    DateFormat oldFormat = Model.DateFormat;
                    _isUpdatingFormat = true;

                    string newDate = null;
                    // In Now mode the stored Date is "0" and the display comes from the clock, so
                    // nothing needs converting.
                    if (Model.DateTimeType == DateTimeType.Custom)
                    {
                        newDate = BuildFormattedDate(Model.Date, oldFormat, value);
                    }

                    Model.DateFormat = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(DateFormat));

                    // Goes through the Date setter so that the converted value is recorded and
                    // notified like any other edit.
                    if (newDate != null)
                    {
                        Date = newDate;
                    }

                    OnPropertyChanged(nameof(DisplayDateTime));
                    RaiseVisualChangedEvent();

                    // The flag is cleared before resizing, so ticks resume once the element has
                    // its new width and height for the new text length.
                    _isUpdatingFormat = false;
                    AutoWidth();
                    AutoHeight();
                }
            }
        }

        public TimeFormat TimeFormat
        {
            get { return Model.TimeFormat; }
            set
            {
                if (Model.TimeFormat != value)
                {
                    // Mirrors the DateFormat setter: the old time format is kept so the stored
                    // Time can be parsed before it is converted.
                    TimeFormat oldFormat = Model.TimeFormat;
                    _isUpdatingFormat = true;

                    string newTime = null;
                    if (Model.DateTimeType == DateTimeType.Custom)
                    {
                        newTime = BuildFormattedTime(Model.Time, oldFormat, value);
                    }

                    Model.TimeFormat = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(TimeFormat));

                    if (newTime != null)
                    {
                        Time = newTime;
                    }

                    OnPropertyChanged(nameof(DisplayDateTime));
                    RaiseVisualChangedEvent();

                    _isUpdatingFormat = false;
                    AutoWidth();
                    AutoHeight();
                }
            }
        }

        public string Date
        {
            get { return Model.Date; }
            set
            {
                // Setting the same string again does nothing, so no change record is made for it.
                if (Model.Date != value)
                {
                    Model.Date = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(Date));
                    OnPropertyChanged(nameof(DisplayDateTime));
                }
            }
        }

        public string Time
        {
            get { return Model.Time; }
            set
            {
                if (Model.Time != value)
                {
                    Model.Time = value;
                    OnPropertyChanged();
                    // The call above records the change for undo; this one shows it.
                    OnPropertyChanged(nameof(Time));
                    OnPropertyChanged(nameof(DisplayDateTime));
                }
            }
        }

        /// <summary>
        /// Choices offered for each setting. None comes first in both format lists.
        /// </summary>
        static List<DateFormat> _dateFormats = new List<DateFormat>() { DateFormat.None,
        DateFormat.yyyyMMdd, DateFormat.yyyyMM, DateFormat.MMdd,
        DateFormat.yyyy_MM_dd, DateFormat.yyyy_MM, DateFormat.MM_dd,
        DateFormat.yyyy__MM__dd, DateFormat.yyyy__MM, DateFormat.MM__dd
        };
        public static List<DateFormat> DateFormats => _dateFormats;

        static List<TimeFormat> _timeFormats = new List<TimeFormat>() { TimeFormat.None,
        TimeFormat.HHmmss, TimeFormat.HHmm, TimeFormat.mmss,
        };
        public static List<TimeFormat> TimeFormats => _timeFormats;

        static List<DateTimeType> _dateTimeTypes = new List<DateTimeType>() { DateTimeType.Now, DateTimeType.Custom };
        public static List<DateTimeType> DateTimeTypes => _dateTimeTypes;

        /// <summary>
        /// 显示的日期时间
        /// </summary>
        public string DisplayDateTime
        {
            get
            {
                // With no date format and no time format there is nothing to show, whatever the
                // mode.
                if (DateFormat == DateFormat.None && TimeFormat == TimeFormat.None)
                {
                    return string.Empty;
                }
                
                // Builds one combined pattern. For example, yyyy_MM_dd with HHmm gives "yyyy-MM-dd
                // HH:mm".
                if (Model.DateTimeType == DateTimeType.Now)
                {
                    string format = GetFormat(DateFormat, TimeFormat);
                    DateTime now    = DateTime.Now;
                    return now.ToString(format);
                }

                // Custom mode joins the parts that are not blank and not "0". count records
                // whether a date came first, so a lone Time gets no leading space.
                string  result    = string.Empty;
                int count = 0;
                if (!string.IsNullOrWhiteSpace(Date) && Date != "0")
                {
                    result += Date;
                    count++;
                }

                if (!string.IsNullOrWhiteSpace(Time) && Time != "0")
                {
                    if (count > 0)
                    {
                        result += " ";
                    }
                    result += Time;
                }

                return result;
            }
        }

        /// <summary>
        /// The text is always derived from the date/time settings. Assignments are ignored, and
        /// HasEditMode is false.
        /// </summary>
        public override string Text
        {
            get
            {
                if (Model == null)
                {
                    return null;
                }
                return DisplayDateTime;
            }

            set
            {
            }
        }

        /// <summary>
        /// The year, month and day suffixes come from localized resources and are placed between
        /// the specifiers of the yyyyMMdd-style formats.
        /// </summary>
        private static string GetYearName()
        {
            return norlenex.Util.ResourceUtil.GetString("DateTime.Year");
        }

        private static string GetMonthName()
        {
            return norlenex.Util.ResourceUtil.GetString("DateTime.Month");
        }

        private static string GetDayName()
        {
            return norlenex.Util.ResourceUtil.GetString("DateTime.Day");
        }

        /*
         * 日期格式
         yyyyMMdd, yyyyMM, MMdd
         年-月-日, 年-月, 月-日
         年/月/日, 年/月, 月/日
         */
        public static string GetFormat(Norlenex.Documents.Elements.DateTimes.DateFormat dateFormat)
        {
            // None, and any value not listed, gives an empty pattern, which the combined overload
            // trims away.
            string format = string.Empty;
            switch (dateFormat)
            {
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyyMMdd:
                    format += $"yyyy{GetYearName()}MM{GetMonthName()}dd{GetDayName()}";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyyMM:
                    format += $"yyyy{GetYearName()}MM{GetMonthName()}";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.MMdd:
                    format += $"MM{GetMonthName()}dd{GetDayName()}";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyy_MM_dd:
                    format += "yyyy-MM-dd";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyy_MM:
                    format += "yyyy-MM";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.MM_dd:
                    format += "MM-dd";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyy__MM__dd:
                    format += "yyyy/MM/dd";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.yyyy__MM:
                    format += "yyyy/MM";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.MM__dd:
                    format += "MM/dd";
                    break;
                case Norlenex.Documents.Elements.DateTimes.DateFormat.None:
                default:
                    break;
            }

            return format;
        }

        /*
         * 时间格式
         HHmmss，HHmm，mmss
         */
        public static string GetFormat(Norlenex.Documents.Elements.DateTimes.TimeFormat timeFormat)
        {
            // None, and any value not listed, gives an empty pattern.
            string format = string.Empty;

            switch (timeFormat)
            {
                case Norlenex.Documents.Elements.DateTimes.TimeFormat.HHmmss:
                    format += "HH:mm:ss";
                    break;
                case Norlenex.Documents.Elements.DateTimes.TimeFormat.HHmm:
                    format += "HH:mm";
                    break;
                case Norlenex.Documents.Elements.DateTimes.TimeFormat.mmss:
                    format += "mm:ss";
                    break;
                case Norlenex.Documents.Elements.DateTimes.TimeFormat.None:
                default:
                    break;
            }
            return format;

        }

        public static string GetFormat(Norlenex.Documents.Elements.DateTimes.DateFormat dateFormat, Norlenex.Documents.Elements.DateTimes.TimeFormat timeFormat)
        {
            // Trim removes the joining space when one side is empty. For example, DateFormat.None
            // with HHmm gives "HH:mm" and not " HH:mm".
            string result = GetFormat(dateFormat) + " " +
                            GetFormat(timeFormat);

            return result.Trim();
        }

        private static string BuildFormattedDate(string dateText, DateFormat oldFormat, DateFormat newFormat)
        {
            // Returns the "0" absent marker when the date part is turned off.
            if (newFormat == DateFormat.None)
            {
                return "0";
            }

            // Today's year, month and day are the defaults. Values parsed from the old text
            // replace them only where parsing succeeds.
            var now = DateTime.Now;
            int year = now.Year, month = now.Month, day = now.Day;

            if (oldFormat != DateFormat.None && !string.IsNullOrWhiteSpace(dateText) && dateText != "0")
            {
                TryParseDate(dateText, oldFormat, ref year, ref month, ref day);
            }

            // Out-of-range values fall back to today. A day that is too large is clamped to the
            // month's length instead: month 6 with day 31 becomes day 30.
            if (year < 1 || year > 9999) year = now.Year;
            if (month < 1 || month > 12) month = now.Month;
            if (day < 1) day = now.Day;
            day = Math.Min(day, DateTime.DaysInMonth(year, month));
            var dt = new DateTime(year, month, day);
            return dt.ToString(GetFormat(newFormat));
        }

        /// <summary>
        /// Works like BuildFormattedDate for hours, minutes and seconds: the current time is the
        /// default and the parsed values override it.
        /// </summary>
        private static string BuildFormattedTime(string timeText, TimeFormat oldFormat, TimeFormat newFormat)
        {
            if (newFormat == TimeFormat.None)
            {
                return "0";
            }

            var now = DateTime.Now;
            int hour = now.Hour, minute = now.Minute, second = now.Second;

            if (oldFormat != TimeFormat.None && !string.IsNullOrWhiteSpace(timeText) && timeText != "0")
            {
                TryParseTime(timeText, oldFormat, ref hour, ref minute, ref second);
            }

            if (hour < 0 || hour > 23) hour = now.Hour;
            if (minute < 0 || minute > 59) minute = now.Minute;
            if (second < 0 || second > 59) second = now.Second;
            // Only the time specifiers are formatted, so the fixed date part never shows in the
            // result.
            var dt = new DateTime(2000, 1, 1, hour, minute, second);
            return dt.ToString(GetFormat(newFormat));
        }

        /// <summary>
        /// Reads by fixed positions: year at 0–3, month at 5–6, day at 8–9, or month at 0–1 and day
        /// at 3–4 for month-day formats. Each separator is assumed to be one character long, and
        /// that includes the localized suffixes. Fields that fail to parse keep their incoming
        /// values.
        /// </summary>
        private static void TryParseDate(string text, DateFormat format, ref int year, ref int month, ref int day)
        {
            try
            {
                switch (format)
                {
                    case DateFormat.yyyyMMdd:
                    case DateFormat.yyyy_MM_dd:
                    case DateFormat.yyyy__MM__dd:
                        // The length check keeps every Substring call in range. Shorter text
                        // leaves all three values unchanged.
                        if (text.Length >= 10)
                        {
                            if (int.TryParse(text.Substring(0, 4), out int y)) year = y;
                            if (int.TryParse(text.Substring(5, 2), out int m)) month = m;
                            if (int.TryParse(text.Substring(8, 2), out int d)) day = d;
                        }
                        break;
                    case DateFormat.yyyyMM:
                    case DateFormat.yyyy_MM:
                    case DateFormat.yyyy__MM:
                        if (text.Length >= 7)
                        {
                            if (int.TryParse(text.Substring(0, 4), out int y)) year = y;
                            if (int.TryParse(text.Substring(5, 2), out int m)) month = m;
                        }
                        break;
                    case DateFormat.MMdd:
                    case DateFormat.MM_dd:
                    case DateFormat.MM__dd:
                        if (text.Length >= 5)
                        {
                            if (int.TryParse(text.Substring(0, 2), out int m)) month = m;
                            if (int.TryParse(text.Substring(3, 2), out int d)) day = d;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error: {ex}");
            }
        }

        /// <summary>
        /// Reads by fixed positions for "HH:mm:ss" (0, 3, 6) or the two-field forms (0, 3). Text
        /// that is too short, or fields that do not parse, keep the current-time defaults.
        /// </summary>
        private static void TryParseTime(string text, TimeFormat format, ref int hour, ref int minute, ref int second)
        {
            try
            {
                switch (format)
                {
                    case TimeFormat.HHmmss:
                        if (text.Length >= 8)
                        {
                            if (int.TryParse(text.Substring(0, 2), out int h)) hour = h;
                            if (int.TryParse(text.Substring(3, 2), out int m)) minute = m;
                            if (int.TryParse(text.Substring(6, 2), out int s)) second = s;
                        }
                        break;
                    case TimeFormat.HHmm:
                        if (text.Length >= 5)
                        {
                            if (int.TryParse(text.Substring(0, 2), out int h)) hour = h;
                            if (int.TryParse(text.Substring(3, 2), out int m)) minute = m;
                        }
                        break;
                    case TimeFormat.mmss:
                        if (text.Length >= 5)
                        {
                            if (int.TryParse(text.Substring(0, 2), out int m)) minute = m;
                            if (int.TryParse(text.Substring(3, 2), out int s)) second = s;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                norlenex.Util.Log.Error($"Error: {ex}");
            }
        }

        /// <summary>
        /// The element cannot be edited inline, because its text is always computed.
        /// </summary>
        public override bool HasEditMode => false;

        public override void Dispose()
        {
            base.Dispose();
            // Stops the ticks, so a disposed view model no longer raises display notifications.
            Timer?.Stop();
        }
    }
}
