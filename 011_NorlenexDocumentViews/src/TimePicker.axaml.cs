/*
 * A time-of-day editor that keeps Hour, Minute and Second as styled properties and keeps the Text
 * string in step with them both ways. A change to any of the three runs UpdateText, which formats
 * them into Text through GetText. Setting Text runs ApplyText, which parses fixed character
 * positions back into the three values; the _isTextChanged flag stops that write-back from
 * reformatting Text partway through. A popup of three list boxes stages the user's choice in the
 * Temp properties and copies it into the real ones only on OK, while TimeFormat decides which list
 * boxes are shown.
 */
using Avalonia;
using Avalonia.Controls;
using Norlenex.Document.Views.Controls;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Documents.Elements.DateTimes;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Norlenex.Document.Views;
public partial class TimePicker : UserControl
{
    /// <summary>
    /// Class handlers are registered once for the type, so every change to Hour, Minute or Second
    /// on any instance reformats Text, whether it comes from code, a binding or the popup's OK
    /// button.
    /// </summary>
    static TimePicker()
    {
        HourProperty.Changed.AddClassHandler<TimePicker>((x, _) => x.UpdateText());
        MinuteProperty.Changed.AddClassHandler<TimePicker>((x, _) => x.UpdateText());
        SecondProperty.Changed.AddClassHandler<TimePicker>((x, _) => x.UpdateText());
    }

    /// <summary>
    /// InitializeComponent runs first so the named list boxes and popup exist. The lists are filled
    /// next, and UpdateText runs last so Text starts out matching the default time.
    /// </summary>
    public TimePicker()
    {
        InitializeComponent();
        InitalizeHours();
        InitalizeMinutes();
        InitalizeSeconds();
        UpdateText();
    }

    #region TimeFormat
    /// <summary>
    /// The coerce callback serves as a change hook. It runs on each value that is set and returns
    /// that value unchanged.
    /// </summary>
    public static readonly StyledProperty<TimeFormat> TimeFormatProperty =
       AvaloniaProperty.Register<TimePicker, TimeFormat>(nameof(TimeFormat),
           TimeFormat.HHmmss, defaultBindingMode: Avalonia.Data.BindingMode.OneWay,
           coerce: OnTimeFormatChanged);

    bool _isTimeFormatChanging = false;
    /// <summary>
    /// Visibility comes from substring checks on the enum name. For example, HHmm shows the hour
    /// and minute lists and hides the seconds list, while None hides all three. The flag makes
    /// ApplyText and UpdateText return early while this runs.
    /// </summary>
    private static TimeFormat OnTimeFormatChanged(AvaloniaObject sender, TimeFormat args)
    {
        // 判断sender是否为时间选择器
        if (sender is TimePicker picker)
        {
            picker._isTimeFormatChanging = true;
            string format = args.ToString();
            if (format.Contains("HH"))
            {
                picker.HourListBox.IsVisible = true;
            }
            else
            {
                picker.HourListBox.IsVisible = false;
            }
            if (format.Contains("mm"))
            {
                picker.MinuteListBox.IsVisible = true;
            }
            else
            {
                picker.MinuteListBox.IsVisible = false;
            }
            if (format.Contains("ss"))
            {
                picker.SecondListBox.IsVisible = true;
            }
            else
            {
                picker.SecondListBox.IsVisible = false;
            }

            picker._isTimeFormatChanging = false;
        }
        return args;
    }

    public TimeFormat TimeFormat
    {
        get => GetValue(TimeFormatProperty);
        // SetCurrentValue changes the value without removing an existing binding on the property.
        set => SetCurrentValue(TimeFormatProperty, value);
    }
    #endregion

    #region Hour
    public static readonly StyledProperty<int> HourProperty =
       AvaloniaProperty.Register<TimePicker, int>(nameof(Hour), DateTime.Now.Hour);
    public int Hour
    {
        get => GetValue(HourProperty);
        set => SetCurrentValue(HourProperty, value);
    }
    #endregion

    #region Minute
    public static readonly StyledProperty<int> MinuteProperty =
       AvaloniaProperty.Register<TimePicker, int>(nameof(Minute), DateTime.Now.Minute);
    public int Minute
    {
        get => GetValue(MinuteProperty);
        set => SetCurrentValue(MinuteProperty, value);
    }
    #endregion

    #region Second
    public static readonly StyledProperty<int> SecondProperty =
        AvaloniaProperty.Register<TimePicker, int>(nameof(Second), DateTime.Now.Second);
    public int Second
    {
        get => GetValue(SecondProperty);
        set => SetCurrentValue(SecondProperty, value);
    }
    #endregion
    #region Text
    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<TimePicker, string>(nameof(Text), DateTime.Now.Date.ToString("yyyy-MM-dd"), defaultBindingMode: Avalonia.Data.BindingMode.OneWay, coerce: OnTextChanged);
    public string Text
    {
        get => GetValue(TextProperty);
        set => SetCurrentValue(TextProperty, value);
    }

    /// <summary>
    /// Text keeps the string exactly as it was given, even when some or all of its parts fail to
    /// parse.
    /// </summary>
    static string OnTextChanged(AvaloniaObject sender, string args)
    {
        (sender as TimePicker).ApplyText(args);
        return args;
    }

    /// <summary>
    /// While this is true, the Hour, Minute and Second writes made by ApplyText do not rewrite Text
    /// from the partly updated values.
    /// </summary>
    bool _isTextChanged = false;
    void ApplyText(string text)
    {
        if (_isTimeFormatChanging)
        {
            return;
        }
        // Empty, whitespace-only and "0" inputs leave the current time untouched.
        if (String.IsNullOrWhiteSpace(text) || text == "0")
        {
            return;
        }
        _isTextChanged = true;
        try
        {
            // Positions are fixed and the separators are not checked. For "09:05:30" under HHmmss,
            // characters 0-1 give hour 9, 3-4 give minute 5 and 6-7 give second 30. Each part is
            // range-checked on its own, so "25:10:00" leaves Hour as it was but still sets minute
            // 10 and second 0.
            switch (TimeFormat)
            {
                case TimeFormat.HHmmss:
                    if (text.Length >= 8)
                    {
                        if (int.TryParse(text.Substring(0, 2), out int hour) && hour >= 0 && hour < 24)
                        {
                            Hour = hour;
                        }
                        if (int.TryParse(text.Substring(3, 2), out int minute) && minute >= 0 && minute < 60)
                        {
                            Minute = minute;
                        }
                        if (int.TryParse(text.Substring(6, 2), out int second) && second >= 0 && second < 60)
                        {
                            Second = second;
                        }
                    }
                    break;
                case TimeFormat.HHmm:
                    if (text.Length >= 5)
                    {
                        if (int.TryParse(text.Substring(0, 2), out int hour) && hour >= 0 && hour < 24)
                        {
                            Hour = hour;
                        }
                        if (int.TryParse(text.Substring(3, 2), out int minute) && minute >= 0 && minute < 60)
                        {
                            Minute = minute;
                        }
                    }
                    break;
                // Here the first pair is minutes. For example, "12:45" gives minute 12 and second
                // 45, and Hour is left unchanged.
                case TimeFormat.mmss:
                    if (text.Length >= 5)
                    {
                        if (int.TryParse(text.Substring(0, 2), out int minute) && minute >= 0 && minute < 60)
                        {
                            Minute = minute;
                        }
                        if (int.TryParse(text.Substring(3, 2), out int second) && second >= 0 && second < 60)
                        {
                            Second = second;
                        }
                    }
                    break;
                case TimeFormat.None:
                    break;
                default:
                    break;
            }
        }
        catch (Exception e)
        {
            norlenex.Util.Log.Error($"Error: {e}");
        }
        // The flag is cleared after the catch, so a logged exception still lets later changes
        // update Text.
        _isTextChanged = false;
    }

    string GetText()
    {

        if (this.TimeFormat == TimeFormat.None)
        {
            return string.Empty;
        }
        // The fixed date only carries the time. The DateTime constructor throws
        // ArgumentOutOfRangeException if Hour is outside 0-23 or Minute or Second is outside 0-59,
        // because the properties themselves are not range-limited.
        DateTime dateTime = new(2000, 1, 1, Hour, Minute, Second);
        return dateTime.ToString(DateTimeElementViewModel.GetFormat(this.TimeFormat));
    }
    /// <summary>
    /// Text is not rewritten while the format is being coerced or while ApplyText is parsing.
    /// </summary>
    void UpdateText()
    {
        if (_isTimeFormatChanging)
        {
            return;
        }
        if (_isTextChanged)
        {
            return;
        }
        Text = GetText();
    }
    #endregion

    #region Dates
    /// <summary>
    /// These hold the fixed choices 0-23, 0-59 and 0-59. They are filled by the Inital methods in
    /// the constructor, and each method clears its list first so it never gains duplicates.
    /// </summary>
    public ObservableCollection<int> Hours { get; private set; } = new();
    public ObservableCollection<int> Minutes { get; private set; } = new();
    public ObservableCollection<int> Seconds { get; private set; } = new();

    void InitalizeHours()
    {
        Hours.Clear();
        for (int hour = 0; hour < 24; hour++)
        {
            Hours.Add(hour);
        }
    }

    void InitalizeMinutes()
    {
        Minutes.Clear();
        for (int minute = 0; minute < 60; minute++)
        {
            Minutes.Add(minute);
        }
    }

    void InitalizeSeconds()
    {
        Seconds.Clear();
        for (int second = 0; second < 60; second++)
        {
            Seconds.Add(second);
        }
    }

    #endregion
    #region TempDate
    /// <summary>
    /// These stage the popup selection. OpenSettingPanel copies the real values in, OK copies them
    /// back, and Cancel just closes the popup, so the real values stay unchanged.
    /// </summary>
    public static readonly StyledProperty<int> TempHourProperty =
        AvaloniaProperty.Register<TimePicker, int>(nameof(TempHour), DateTime.Now.Hour);
    public int TempHour
    {
        get => GetValue(TempHourProperty);
        set => SetCurrentValue(TempHourProperty, value);
    }

    public static readonly StyledProperty<int> TempMinuteProperty =
        AvaloniaProperty.Register<TimePicker, int>(nameof(TempMinute), DateTime.Now.Minute);
    public int TempMinute
    {
        get => GetValue(TempMinuteProperty);
        set => SetCurrentValue(TempMinuteProperty, value);
    }
    public static readonly StyledProperty<int> TempSecondProperty =
        AvaloniaProperty.Register<TimePicker, int>(nameof(TempSecond), DateTime.Now.Second);
    public int TempSecond
    {
        get => GetValue(TempSecondProperty);
        set => SetCurrentValue(TempSecondProperty, value);
    }

    #endregion




    void setting_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        OpenSettingPanel();
    }

    void OpenSettingPanel()
    {
        // After the Temp values are copied, each list is scrolled so its selected entry is visible
        // when the popup opens.
        settingPopup.IsOpen = true;

        // 设置临时变量
        TempHour = Hour;
        TempMinute = Minute;
        TempSecond = Second;
        // 滚动1
        HourListBox.ScrollIntoView(HourListBox.SelectedItem);
        // 滚动2
        MinuteListBox.ScrollIntoView(MinuteListBox.SelectedItem);
        // 滚动3
        SecondListBox.ScrollIntoView(SecondListBox.SelectedItem);

    }

    void settingCancel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        settingPopup.IsOpen = false;
    }

    void settingOK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // 将临时变量应用到实际变量
        Hour = TempHour;
        Minute = TempMinute;
        Second = TempSecond;
        // 关闭面板
        settingPopup.IsOpen = false;
    }

    void gridRoot_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // The panel opens only when the press lands on gridRoot itself, not on a child control
        // inside it.
        if (e.Source == sender)
        {
            OpenSettingPanel();
        }
    }
}
