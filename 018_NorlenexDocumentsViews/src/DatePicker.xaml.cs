/*
 * A WPF user control that edits a date through year, month and day list boxes and keeps a
 * formatted Text string in step with them in both directions. Year, Month and Day are dependency
 * properties: a Year or Month change resizes the Days collection to the month's length and then
 * rebuilds Text, and a Day change only rebuilds Text. Writing Text parses it back into the three
 * parts at fixed character positions chosen by DateFormat. The flags _isTextChanged and
 * _isDataFormatChanging stop parsing and regenerating from triggering each other. A popup edits
 * the Temp copies of the parts, and OK copies them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norlenex.Documents.Elements.DateTimes;
using Norlenex.Documents.ViewModels;
using Utils;

namespace Norlenex.Documents.Views
{
    public partial class DatePicker : UserControl
    {
        /// <summary>
        /// True only while OnDateFormatChanged toggles list box visibility; while set, UpdateText
        /// and OnTextChanged return immediately.
        /// </summary>
        private bool _isDataFormatChanging;
        public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register(
            "DateFormat", typeof(DateFormat), typeof(DatePicker),
            new PropertyMetadata(DateFormat.yyyyMMdd, OnDateFormatChanged));

        /// <summary>
        /// Shows each list box only if the enum name contains its token. For example, yyyy_MM shows
        /// year and month and collapses day, and MM_dd_hh_mm_ss_fff hides year. Contains is
        /// case-sensitive here, so the lowercase "mm" in time formats does not count as a month.
        /// UpdateText runs after the flag is cleared, so Text is reformatted in the new format.
        /// </summary>
        private static void OnDateFormatChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var datePicker = sender as DatePicker;
            datePicker._isDataFormatChanging = true;

            var format = ((DateFormat)args.NewValue).ToString();
            if (format.Contains("yyyy"))
            {
                datePicker.YearListBox.Visibility = Visibility.Visible;
            }
            else
            {
                datePicker.YearListBox.Visibility = Visibility.Collapsed;
            }
            if (format.Contains("MM"))
            {
                datePicker.MonthListBox.Visibility = Visibility.Visible;
            }
            else
            {
                datePicker.MonthListBox.Visibility = Visibility.Collapsed;
            }
            if (format.Contains("dd"))
            {
                datePicker.DayListBox.Visibility = Visibility.Visible;
            }
            else
            {
                datePicker.DayListBox.Visibility = Visibility.Collapsed;
            }

            datePicker._isDataFormatChanging = false;

            datePicker.UpdateText();
        }
        /// <summary>
        /// Every setter in this control uses SetCurrentValue, so assigning from code keeps any
        /// binding on the property instead of replacing it with a local value.
        /// </summary>
        public DateFormat DateFormat
        {
            get { return (DateFormat)GetValue(DateFormatProperty); }
            set { SetCurrentValue(DateFormatProperty, value); }
        }

        /// <summary>
        /// MinYear defaults to 1900 and MaxYear to 2100. Changing either one rebuilds the Years
        /// list.
        /// </summary>
        public static readonly DependencyProperty MinYearProperty = DependencyProperty.Register(
            "MinYear", typeof(int), typeof(DatePicker),
            new PropertyMetadata(1900, OnYearsChanged));

        private static void OnYearsChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DatePicker).InitalizeYears();
        }

        /// <summary>
        /// Fills Years with a half-open range in which MaxYear itself is excluded. The defaults
        /// give 1900 through 2099, which is 200 entries. The list stays empty if MinYear is not
        /// below MaxYear.
        /// </summary>
        private void InitalizeYears()
        {
            Years.Clear();
            for (int i = MinYear; i < MaxYear; i++)
            {
                Years.Add(i);
            }
        }

        private void InitalizeMonths()
        {
            Months.Clear();
            for (int i = 1; i <= 12; i++)
            {
                Months.Add(i);
            }
        }

        /// <summary>
        /// Finds the month length by going to the 1st, adding a month and stepping back a day. For
        /// February 2024 that is Mar 1, then Feb 29, so 29. Days is then grown or shrunk in place
        /// instead of being rebuilt, which assumes it holds 1..Count in order. new DateTime throws
        /// if Year or Month lies outside DateTime's range.
        /// </summary>
        private void InitalizeDays()
        {
            int day = Day;
            int lastDayOfMonth;
            var date = new DateTime(Year, Month, 1);
            date = date.AddMonths(1);
            date = date.AddDays(-1);
            lastDayOfMonth = date.Day;

            if (lastDayOfMonth > Days.Count)
            {
                for (int i = Days.Count + 1; i <= lastDayOfMonth; i++)
                {
                    Days.Add(i);
                }
            }
            else if (lastDayOfMonth < Days.Count)
            {
                // Removes values by value from lastDayOfMonth+1 up to the old count. Going from 31
                // to 28 removes 29, 30 and 31.
                for (int i = Days.Count, j = lastDayOfMonth + 1; j <= i; j++)
                {
                    Days.Remove(j);
                }
            }

            // day was captured before the list changed. Moving from the 31st into a 30-day month
            // drops 31, so Day falls back to 1 and the list box selection is moved to match.
            if (!Days.Contains(day))
            {
                Day = 1;
                DayListBox.SetCurrentValue(ListBox.SelectedItemProperty, Day);
            }
        }
        public int MinYear
        {
            get { return (int)GetValue(MinYearProperty); }
            set { SetCurrentValue(MinYearProperty, value); }
        }

        public static readonly DependencyProperty MaxYearProperty = DependencyProperty.Register(
            "MaxYear", typeof(int), typeof(DatePicker),
            new PropertyMetadata(2100, OnYearsChanged));

        public int MaxYear
        {
            get { return (int)GetValue(MaxYearProperty); }
            set { SetCurrentValue(MaxYearProperty, value); }
        }

        /// <summary>
        /// The Year, Month, Day and Text defaults come from the clock once, when the static fields
        /// initialize, and not per instance. A Year or Month change goes through OnDaysChanged.
        /// </summary>
        public static readonly DependencyProperty YearProperty = DependencyProperty.Register(
            "Year", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Year, OnDaysChanged));

        public int Year
        {
            get { return (int)GetValue(YearProperty); }
            set { SetCurrentValue(YearProperty, value); }
        }

        public static readonly DependencyProperty MonthProperty = DependencyProperty.Register(
            "Month", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Month, OnDaysChanged));

        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetCurrentValue(MonthProperty, value); }
        }

        /// <summary>
        /// A Day change only refreshes Text, because the set of valid days does not depend on the
        /// day.
        /// </summary>
        public static readonly DependencyProperty DayProperty = DependencyProperty.Register(
            "Day", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Day, OnDayChanged));

        public int Day
        {
            get { return (int)GetValue(DayProperty); }
            set { SetCurrentValue(DayProperty, value); }
        }

        private static void OnDayChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as DatePicker).UpdateText();
        }

        /// <summary>
        /// Days is resized before Text is rebuilt, so a Day that no longer fits has already been
        /// reset to 1. Without this, GetText could try to build an invalid date such as Feb 31.
        /// </summary>
        private static void OnDaysChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var datePicker = sender as DatePicker;
            datePicker.InitalizeDays();
            datePicker.UpdateText();
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Date.ToString("yyyy-MM-dd"), OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }

        /// <summary>
        /// True while OnTextChanged writes Year, Month and Day. The property callbacks then reach
        /// UpdateText, which returns, so Text is not rewritten in the middle of a parse, and a
        /// nested Text change is ignored.
        /// </summary>
        private bool _isTextChanged;
        private static void OnTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            DatePicker datePicker = sender as DatePicker;
            if (datePicker._isTextChanged)
            {
                return;
            }
            datePicker.OnTextChanged();
        }

        /// <summary>
        /// Empty, whitespace or "0" text leaves the parts unchanged. Parsing runs in the order
        /// year, month, day, because setting Month resizes Days synchronously before the day is
        /// checked. For example, "2024-02-29" in yyyy_MM_dd sets 2024, then 2, then 29, which is
        /// accepted because Days now has 29 entries. A day absent from Days is ignored.
        /// </summary>
        private void OnTextChanged()
        {
            if (_isDataFormatChanging)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Text) || Text == "0")
            {
                return;
            }
            _isTextChanged = true;
            try
            {
                int year;
                int month;
                int day;
                // DateFormat.none matches no case, so nothing is parsed.
                switch (DateFormat)
                {
                    case DateFormat.yyyy_MM_dd:
                        // Year-first formats read the year at 0–3, the month at 5–6 and the day at
                        // 8–9. Month-first formats read the month at 0–1 and the day at 3–4. A
                        // month is applied only if it is between 1 and 12.
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(8, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.yyyy_MM:
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        break;
                    case DateFormat.MM_dd:
                        if (int.TryParse(Text.Substring(0, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(3, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.yyyyMMdd:
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(8, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.yyyyMM:
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        break;
                    case DateFormat.MMdd:
                        if (int.TryParse(Text.Substring(0, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(3, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.yyyy_MM_dd_T_hhmmss_fff_z:
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(8, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.yyyy_MM_dd_hh_mm_ss_fff:
                        if (int.TryParse(Text.Substring(0, 4), out year))
                        {
                            Year = year;
                        }
                        if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(8, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                    case DateFormat.MM_dd_hh_mm_ss_fff:
                        if (int.TryParse(Text.Substring(0, 2), out month) && month >= 1 && month <= 12)
                        {
                            Month = month;
                        }
                        if (int.TryParse(Text.Substring(3, 2), out day) && Days.Contains(day))
                        {
                            Day = day;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Text shorter than a Substring range throws. The exception is logged here, and
                // any parts set before the throw keep their new values.
                LogUtil.Log(ex, "");
            }
            // Reached even after an exception because the catch swallows every exception, so the
            // flag is always cleared.
            _isTextChanged = false;
        }

        /// <summary>
        /// Returns an empty string for DateFormat.none. Otherwise it formats the current parts with
        /// the format string that DateTimeElementViewModel supplies for DateFormat.
        /// </summary>
        private string GetText()
        {
            if (DateFormat == DateFormat.none)
            {
                return string.Empty;
            }

            return DateTimeFormatUtil.Format(new DateTime(Year, Month, Day), DateTimeElementViewModel.GetFormat(DateFormat));
        }

        /// <summary>
        /// Skips regeneration during a format change, during a Text parse, or while the day list
        /// box has no selection.
        /// </summary>
        private void UpdateText()
        {
            if (_isDataFormatChanging)
            {
                return;
            }
            if (_isTextChanged)
            {
                return;
            }
            if (DayListBox.SelectedItem == null)
            {
                return;
            }
            Text = GetText();
        }
        /// <summary>
        /// The collections are created before InitializeComponent so they exist when the XAML
        /// loads. InitalizeDays runs last because it reads Year and Month, and starting from an
        /// empty Days it fills 1 through the month's last day.
        /// </summary>
        public DatePicker()
        {
            this.Years = new ObservableCollection<int>();
            this.Months = new ObservableCollection<int>();
            this.Days = new ObservableCollection<int>();
            InitializeComponent();
            this.InitalizeYears();
            this.InitalizeMonths();
            this.InitalizeDays();
        }

        public ObservableCollection<int> Years { get; private set; }

        public ObservableCollection<int> Months { get; private set; }

        public ObservableCollection<int> Days { get; private set; }
        
        /// <summary>
        /// The Temp properties hold the popup's pending choice. They have no change callbacks, so
        /// editing them touches neither Days nor Text until OK.
        /// </summary>
        public static readonly DependencyProperty TempYearProperty = DependencyProperty.Register(
            "TempYear", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Year));

        public int TempYear
        {
            get { return (int)GetValue(TempYearProperty); }
            set { SetCurrentValue(TempYearProperty, value); }
        }

        public static readonly DependencyProperty TempMonthProperty = DependencyProperty.Register(
            "TempMonth", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Month));

        public int TempMonth
        {
            get { return (int)GetValue(TempMonthProperty); }
            set { SetCurrentValue(TempMonthProperty, value); }
        }

        public static readonly DependencyProperty TempDayProperty = DependencyProperty.Register(
            "TempDay", typeof(int), typeof(DatePicker),
            new PropertyMetadata(DateTime.Now.Day));

        public int TempDay
        {
            get { return (int)GetValue(TempDayProperty); }
            set { SetCurrentValue(TempDayProperty, value); }
        }

        private void setting_Click(object sender, RoutedEventArgs e)
        {
            OpenSettingPanel();
        }

        /// <summary>
        /// Opens the popup only when the click lands on the root grid itself and not on a child
        /// element.
        /// </summary>
        private void gridRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Source == sender)
            {
                OpenSettingPanel();
            }
        }

        /// <summary>
        /// Seeds the Temp values from the committed date each time the popup opens, so edits left
        /// from a cancelled session are overwritten. It then scrolls each list to its selected
        /// item.
        /// </summary>
        private void OpenSettingPanel()
        {
            this.settingPopup.IsOpen = true;
            TempYear = Year;
            TempMonth = Month;
            TempDay = Day;
            YearListBox.ScrollIntoView(YearListBox.SelectedItem);
            MonthListBox.ScrollIntoView(MonthListBox.SelectedItem);
            DayListBox.ScrollIntoView(DayListBox.SelectedItem);
        }

        /// <summary>
        /// Closes without copying, so the committed Year, Month and Day stay as they were.
        /// </summary>
        private void settingCancel_Click(object sender, RoutedEventArgs e)
        {
            this.settingPopup.IsOpen = false;
        }

        /// <summary>
        /// Year and Month are committed first, and each can resize Days and reset Day to 1. Day is
        /// written last so the chosen day replaces that reset.
        /// </summary>
        private void settingOK_Click(object sender, RoutedEventArgs e)
        {
            Year = TempYear;
            Month = TempMonth;
            Day = TempDay;
            this.settingPopup.IsOpen = false;
        }
    }
}
