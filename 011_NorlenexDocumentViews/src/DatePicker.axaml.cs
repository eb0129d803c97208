/*
 * A date-selection control that keeps its Year, Month and Day styled properties in step with a
 * formatted Text string and with three list-box data sources. Changing Year or Month rebuilds the
 * day list for that month and regenerates Text. Writing Text parses it back into the parts at
 * fixed character positions. Two flags, _isDataFormatChanging and _isTextChanged, keep the text
 * refresh and the text parse from feeding each other while one of them is running. A popup edits
 * staging TempYear/TempMonth/TempDay values, which OK copies into the real properties and Cancel
 * discards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.DateTimes;
using norlenex.Util;
using System;
using System.Collections.ObjectModel;

namespace Norlenex.Document.Views;

public partial class DatePicker : UserControl
{
    // 日期格式
    public static readonly StyledProperty<DateFormat> DateFormatProperty =
        AvaloniaProperty.Register<DatePicker, DateFormat>(nameof(DateFormat), DateFormat.yyyy_MM_dd, false, BindingMode.OneWay,
            default,
            OnDateFormatChanged);
    /// <summary>
    /// While true, OnTextChanged and UpdateText both return at once, so nothing parses or rewrites
    /// Text during the format callback.
    /// </summary>
    private bool _isDataFormatChanging = false;
    /// <summary>
    /// Passed as the coerce argument of Register, so it runs whenever DateFormat is coerced and
    /// returns the value unchanged. It only toggles list-box visibility by searching the enum
    /// member's name for "yyyy", "MM" and "dd".
    /// </summary>
    private static DateFormat OnDateFormatChanged(object sender, DateFormat args)
    {
        var dp = sender as DatePicker;
        dp!._isDataFormatChanging = true;
        var formatString = args.ToString();
        // Example: yyyy_MM contains "yyyy" and "MM" but not "dd", so the year and month lists show
        // and the day list hides; None hides all three.
        if (formatString.Contains("yyyy"))
        {
            dp.YearListBox.IsVisible = true;
        }
        else
        {
            dp.YearListBox.IsVisible = false;
        }
        if (formatString.Contains("MM"))
        {
            dp.MonthListBox.IsVisible = true;
        }
        else
        {
            dp.MonthListBox.IsVisible = false;
        }
        if (formatString.Contains("dd"))
        {
            dp.DayListBox.IsVisible = true;
        }
        else
        {
            dp.DayListBox.IsVisible = false;
        }
        dp._isDataFormatChanging = false;
        return args;
    }
    public DateFormat DateFormat
    {
        get
        {
            return GetValue(DateFormatProperty);
        }
        set
        {
            SetCurrentValue(DateFormatProperty, value);
        }
    }


    // 最小年份
    public static readonly StyledProperty<int> MinYearProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(MinYear), 1900, false, BindingMode.OneWay);
    // 最大年份
    public static readonly StyledProperty<int> MaxYearProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(MaxYear), 2100, false, BindingMode.OneWay);

    /// <summary>
    /// Year and Month rebuild the day list and refresh Text on every change. The defaults come from
    /// DateTime.Now once, when the type is first initialized.
    /// </summary>
    public static readonly StyledProperty<int> YearProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(Year), DateTime.Now.Year, false, BindingMode.OneWay);
    public static readonly StyledProperty<int> MonthProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(Month), DateTime.Now.Month, false, BindingMode.OneWay);
    /// <summary>
    /// OnDayChanged is a pass-through coerce callback and Day gets no change handler, so Day
    /// changes refresh Text only through the Day setter.
    /// </summary>
    public static readonly StyledProperty<int> DayProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(Day), DateTime.Now.Day, false, BindingMode.OneWay, default, OnDayChanged);

    /// <summary>
    /// Class handlers run for every instance on any change, including changes made through bindings
    /// or SetCurrentValue, not just through the CLR setters.
    /// </summary>
    static DatePicker()
    {
        TextProperty.Changed.AddClassHandler<DatePicker>(OnTextChanged);
        YearProperty.Changed.AddClassHandler<DatePicker>(OnDaysChanged);
        MonthProperty.Changed.AddClassHandler<DatePicker>(OnDaysChanged);
        MinYearProperty.Changed.AddClassHandler<DatePicker>((sender, args) => sender.InitalizeYears());
        MaxYearProperty.Changed.AddClassHandler<DatePicker>((sender, args) => sender.InitalizeYears());
    }
    /// <summary>
    /// The collections are created before InitializeComponent, and InitalizeDays runs after it
    /// because it may write to DayListBox.
    /// </summary>
    public DatePicker()
    {
        Years = new ();
        Months = new ();
        Days = new ();
        InitializeComponent();
        InitalizeYears();
        InitalizeMonths();
        InitalizeDays();
    }
    private void InitalizeYears()
    {
        Years.Clear();
        // MinYear is inclusive and MaxYear exclusive, so the defaults give 1900 to 2099 (200
        // entries); if MinYear is greater than or equal to MaxYear the list stays empty.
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
    /// Updates Days in place to 1..last day of the current month, assuming it already holds
    /// 1..Count in order. If the current Day no longer exists, it resets Day to 1.
    /// </summary>
    private void InitalizeDays()
    {
        var tempDay = Day;
        int endDay;
        // The month length is found by taking the first of the month, adding one month and
        // stepping back one day. Example: Year 2024, Month 2 gives 1 March minus one day, so
        // endDay is 29. Year or Month outside DateTime's range throws here.
        var dt = new DateTime(Year, Month, 1);
        dt = dt.AddMonths(1);
        dt = dt.AddDays(-1);
        endDay = dt.Day;
        if (endDay > Days.Count)
        {
            for (int i = Days.Count + 1; i <= endDay; i++)
            {
                Days.Add(i);
            }
        }
        else if (endDay < Days.Count)
        {
            // Count is captured first because removing items shrinks Days during the loop.
            // Example: going from 31 to 29 days removes 30 and 31.
            var count = Days.Count;
            for (int i = endDay + 1; i <= count; i++)
            {
                Days.Remove(i);
            }
        }
        // Example: Day 31 and a switch to a 30-day month leaves 31 out of Days, so Day becomes 1
        // and the list selection follows.
        if (!Days.Contains(tempDay))
        {
            Day = 1;
            DayListBox.SetCurrentValue(ListBox.SelectedItemProperty, Day);
        }
    }

    public int MinYear
    {
        get
        {
            return GetValue(MinYearProperty);
        }
        set
        {
            SetCurrentValue(MinYearProperty, value);
        }
    }
    public int MaxYear
    {
        get
        {
            return GetValue(MaxYearProperty);
        }
        set
        {
            SetCurrentValue(MaxYearProperty, value);
        }
    }
    /// <summary>
    /// Setting through this property refreshes Text even when the change handler has not already
    /// done so.
    /// </summary>
    public int Year
    {
        get
        {
            return GetValue(YearProperty);
        }
        set
        {
            // The change handler already calls UpdateText when the value really changes; this
            // extra call also covers assignments of an equal value.
            SetValue(YearProperty, value);
            UpdateText();
        }
    }
    public int Month
    {
        get
        {
            return GetValue(MonthProperty);
        }
        set
        {
            SetValue(MonthProperty, value);
            UpdateText();
        }
    }
    public int Day
    {
        get
        {
            return GetValue(DayProperty);
        }
        set
        {
            // SetValue writes a local value, unlike the SetCurrentValue used by the other setters.
            SetValue(DayProperty, value);
            UpdateText();
        }

    }
    private static int OnDayChanged(object sender, int args) 
    {
        return args;
    }
    /// <summary>
    /// Shared by Year and Month: the day list is rebuilt before Text is regenerated, so GetText
    /// sees a Day that is valid for the new month.
    /// </summary>
    private static void OnDaysChanged(object sender, AvaloniaPropertyChangedEventArgs args) 
    {
        var dp = sender as DatePicker;
        dp.InitalizeDays();
        dp.UpdateText();
    }


    /// <summary>
    /// The default is today's date in yyyy-MM-dd form, fixed when the type is initialized.
    /// </summary>
    public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<DatePicker, string>(nameof(Text), DateTime.Now.Date.ToString("yyyy-MM-dd"), false, BindingMode.OneWay);
    public string Text
    {
        get
        {
            return GetValue(TextProperty);
        }
        set
        {
            SetCurrentValue(TextProperty, value);
        }
    }
    /// <summary>
    /// Set for the duration of a parse, so the Year/Month/Day setters it calls skip UpdateText and
    /// do not overwrite the Text being read.
    /// </summary>
    private bool _isTextChanged = false;
    private static void OnTextChanged(object sender, AvaloniaPropertyChangedEventArgs args)
    {
        (sender as DatePicker).OnTextChanged();
    }
    private void OnTextChanged()
    {
        if (_isDataFormatChanging)
        {
            return;
        }
        // Blank text and the literal "0" leave the current date untouched.
        if (string.IsNullOrWhiteSpace(Text) || Text == "0")
        {
            return;
        }
        _isTextChanged = true;
        try
        {
            int year, month, day;
            // Year-first formats read the year from index 0 (4 chars), the month from index 5 and
            // the day from index 8; month-first formats read the month from index 0 and the day
            // from index 3. Example: "2024-02-29" gives 2024, 2 and 29.
            switch (DateFormat)
            {
                case DateFormat.yyyyMMdd:
                    // The year is not range-checked here; only month (1 to 12) and day (must be in
                    // Days) are validated.
                    if (int.TryParse(Text.Substring(0, 4), out year))
                    {
                        Year = year;
                    }
                    if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                    {
                        Month = month;
                    }
                    // Month is assigned before day, so Days has already been rebuilt for the new
                    // month when the day is checked against it.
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
                case DateFormat.yyyy_MM_dd:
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
                case DateFormat.yyyy__MM__dd:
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
                case DateFormat.yyyy__MM:
                    if (int.TryParse(Text.Substring(0, 4), out year))
                    {
                        Year = year;
                    }
                    if (int.TryParse(Text.Substring(5, 2), out month) && month >= 1 && month <= 12)
                    {
                        Month = month;
                    }
                    break;
                case DateFormat.MM__dd:
                    if (int.TryParse(Text.Substring(0, 2), out month) && month >= 1 && month <= 12)
                    {
                        Month = month;
                    }
                    if (int.TryParse(Text.Substring(3, 2), out day) && Days.Contains(day))
                    {
                        Day = day;
                    }
                    break;
                default:
                    break;
            }
        }
        catch (Exception e)
        {
            // Text shorter than the positions being read makes Substring throw. The error is
            // logged, and any parts already assigned keep their new values.
            Log.Error($"Error: {e}");
        }
        // This reset also runs after a caught exception, so a failed parse does not block later
        // text refreshes.
        _isTextChanged = false;
    }
    /// <summary>
    /// Returns an empty string for None. Otherwise it builds a DateTime, which throws if Day does
    /// not exist in that month, and formats it with the pattern DateTimeElementViewModel.GetFormat
    /// gives for the current DateFormat.
    /// </summary>
    private string GetText()
    {
        if (DateFormat == DateFormat.None)
        {
            return string.Empty;
        }
        var date = new DateTime(Year, Month, Day);
        return date.ToString(DateTimeElementViewModel.GetFormat(DateFormat));
    }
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

        // Assigning Text fires OnTextChanged, which parses the new string back. Parsed values
        // equal to the current ones raise no change, and the setters' UpdateText calls are skipped
        // because _isTextChanged is set, so the round trip stops.
        Text = GetText();
    }

    // 年数据源
    public ObservableCollection<int> Years { get; private set; }
    // 月数据源
    public ObservableCollection<int> Months { get; private set; }
    // 日数据源
    public ObservableCollection<int> Days { get; private set; }

    /// <summary>
    /// The Temp properties are staging values for the popup, so list selections do not touch
    /// Year/Month/Day until OK is pressed.
    /// </summary>
    public static readonly StyledProperty<int> TempYearProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(TempYear), DateTime.Now.Year, false, BindingMode.OneWay);
    public int TempYear
    {
        get
        {
            return GetValue(TempYearProperty);
        }
        set
        {
            SetCurrentValue(TempYearProperty, value);
        }
    }
    public static readonly StyledProperty<int> TempMonthProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(TempMonth), DateTime.Now.Month, false, BindingMode.OneWay);
    public int TempMonth
    {
        get
        {
            return GetValue(TempMonthProperty);
        }
        set
        {
            SetCurrentValue(TempMonthProperty, value);
        }
    }
    public static readonly StyledProperty<int> TempDayProperty = AvaloniaProperty.Register<DatePicker, int>(nameof(TempDay), DateTime.Now.Day, false, BindingMode.OneWay);
    public int TempDay
    {
        get
        {
            return GetValue(TempDayProperty);
        }
        set
        {
            SetCurrentValue(TempDayProperty, value);
        }
    }

    void setting_Click(object sender, RoutedEventArgs e) 
    {
        OpenSettingPanel();
    }
    void gridRoot_MouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
    {
        // Opens only when the release lands on the handler's own element, not when it bubbles up
        // from a child.
        if (e.Source == sender)
        {
            OpenSettingPanel();
        }
    }
    /// <summary>
    /// Copies the current date into the staging values and scrolls each list so its selected item
    /// is visible.
    /// </summary>
    void OpenSettingPanel() 
    {
        settingPopup.IsOpen = true;
        TempYear = Year;
        TempMonth = Month;
        TempDay = Day;
        YearListBox.ScrollIntoView(YearListBox.SelectedItem);
        MonthListBox.ScrollIntoView(MonthListBox.SelectedItem);
        DayListBox.ScrollIntoView(DayListBox.SelectedItem);
    }
    /// <summary>
    /// Closing without copying leaves the staging values to be overwritten the next time the panel
    /// opens.
    /// </summary>
    void settingCancel_Click(object sender, RoutedEventArgs e)
    {
        settingPopup.IsOpen = false;
    }
    /// <summary>
    /// Year and Month are assigned before Day; each of those changes can rebuild Days and reset Day
    /// to 1 before TempDay is written.
    /// </summary>
    void settingOK_Click(object sender, RoutedEventArgs e)
    {
        Year = TempYear;
        Month = TempMonth;
        Day = TempDay;
        settingPopup.IsOpen = false;
    }


}
