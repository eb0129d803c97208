/*
 * Runs a four-box IPv4 address entry built from Avalonia TextBoxes. Per-box handlers for key-down,
 * text input and text change filter what can be typed. They also move focus between boxes on a
 * dot, on backspace, on arrow keys and after three digits, and spread pasted dotted text across
 * the boxes. Writes made by the code go through SetPartText, which updates the box and the
 * matching Part property of an IpAddressViewModel DataContext. FocusPart posts its selection and
 * caret changes to the dispatcher so they apply after the box takes focus.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using norlenex.Editor.ViewModels;

namespace norlenex.Editor.Controls;

public partial class IpAddressControl : UserControl
{
  /// <summary>
  /// Octet boxes in left-to-right order; a box's position in this array is the octet index every
  /// handler works with.
  /// </summary>
  private readonly TextBox[] _parts;
  /// <summary>
  /// True only while SetPartText writes a box, so the TextChanged raised by that write is not
  /// sanitized or auto-advanced again.
  /// </summary>
  private bool _suppressTextChanged;
  /// <summary>
  /// Set when three digits moved the focus on by themselves, so the "." typed next (the usual way
  /// to end a number) does not move it a second time; the next key or text clears it.
  /// </summary>
  private bool _autoAdvanced;

  public IpAddressControl()
  {
    _parts = new TextBox[4];
    InitializeComponent();
    _parts[0] = Part1Box;
    _parts[1] = Part2Box;
    _parts[2] = Part3Box;
    _parts[3] = Part4Box;

    for (int index = 0; index < _parts.Length; index++)
    {
      // A C# for-loop shares one variable across iterations, so this copy gives each lambda its
      // own box index.
      int partIndex = index;
      TextBox box = _parts[index];
      // Tunnel routing lets this handler see keys before the TextBox does, so it can swallow
      // paste, dot and boundary navigation keys.
      box.AddHandler(KeyDownEvent, OnPartKeyDown, RoutingStrategies.Tunnel);
      box.TextInput += (_, e) => OnPartTextInput(partIndex, e);
      box.TextChanged += (_, _) => OnPartTextChanged(partIndex);
      box.GotFocus += OnPartGotFocus;
    }
  }

  private void OnPartGotFocus(object? sender, GotFocusEventArgs e)
  {
    if (sender is TextBox box)
    {
      Dispatcher.UIThread.Post(() => box.SelectAll(), DispatcherPriority.Input);
    }
  }

  private async void OnPartKeyDown(object? sender, KeyEventArgs e)
  {
    if (sender is not TextBox box)
    {
      return;
    }

    int index = Array.IndexOf(_parts, box);
    if (index < 0)
    {
      return;
    }

    // IP-specific paste: strip "." and non-digits, split across octets.
    if (e.Key == Key.V && e.KeyModifiers.HasFlag(KeyModifiers.Control) ||
        e.Key == Key.Insert && e.KeyModifiers.HasFlag(KeyModifiers.Shift))
    {
      e.Handled = true;
      var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
      // Handled is set before the await so the TextBox's own paste never runs; a missing clipboard
      // or blank text pastes nothing.
      string? text = clipboard is null ? null : await clipboard.TryGetTextAsync();
      if (!string.IsNullOrWhiteSpace(text))
      {
        ApplyPaste(text.Trim());
      }
      return;
    }

    // Dot + dot-related across-field navigation (IP-specific).
    bool autoAdvanced = _autoAdvanced;
    // Cleared on every key, so the flag only ever swallows the one key right after an
    // auto-advance.
    _autoAdvanced = false;
    if (e.Key is Key.OemPeriod or Key.Decimal)
    {
      e.Handled = true;
      if (!autoAdvanced)
      {
        // In the last box FocusPart ignores index 4, so the dot is swallowed and focus stays put.
        FocusPart(index + 1);
      }
      return;
    }

    // Backspace in an empty box steps back and deletes the previous box's last character, e.g.
    // "192" becomes "19".
    if (e.Key == Key.Back && string.IsNullOrEmpty(box.Text) && index > 0)
    {
      e.Handled = true;
      FocusPart(index - 1, selectAll: false, caretAtEnd: true);
      TextBox prev = _parts[index - 1];
      if (!string.IsNullOrEmpty(prev.Text))
      {
        SetPartText(index - 1, prev.Text[..^1]);
        prev.CaretIndex = prev.Text?.Length ?? 0;
      }
      return;
    }

    // Leaves only when the caret sits at the start with no selection; otherwise the box moves its
    // caret as usual.
    if (e.Key == Key.Left
        && box.CaretIndex == 0
        && box.SelectionStart == box.SelectionEnd
        && index > 0)
    {
      e.Handled = true;
      FocusPart(index - 1, selectAll: false, caretAtEnd: true);
      return;
    }

    if (e.Key == Key.Right
        && box.CaretIndex == (box.Text?.Length ?? 0)
        && box.SelectionStart == box.SelectionEnd
        && index < _parts.Length - 1)
    {
      e.Handled = true;
      FocusPart(index + 1, selectAll: false, caretAtEnd: false);
    }
  }

  private void ApplyPaste(string text)
  {
    if (text.Contains('.'))
    {
      // For "10.0.1" the boxes get "10", "0", "1" and ""; octets beyond the fourth are dropped.
      string[] octets = text.Split('.');
      for (int i = 0; i < _parts.Length; i++)
      {
        string value = i < octets.Length
          ? IpAddressViewModel.SanitizeOctet(octets[i])
          : string.Empty;
        SetPartText(i, value);
      }
      // Focuses the box of the last pasted octet: 3 octets focus index 2, and 5 octets clamp to
      // index 3.
      FocusPart(Math.Clamp(octets.Length, 1, _parts.Length) - 1);
      return;
    }

    // Text without dots goes whole into the focused box, or the first box if none has focus.
    int index = Array.FindIndex(_parts, p => p.IsFocused);
    if (index < 0)
    {
      index = 0;
    }
    string sanitized = IpAddressViewModel.SanitizeOctet(text);
    SetPartText(index, sanitized);
    if (sanitized.Length >= 3)
    {
      FocusPart(index + 1);
    }
  }

  private void OnPartTextInput(int index, TextInputEventArgs e)
  {
    if (string.IsNullOrEmpty(e.Text))
    {
      return;
    }

    // Dots are IP-specific separators.
    bool autoAdvanced = _autoAdvanced;
    _autoAdvanced = false;
    if (e.Text.Any(c => !char.IsDigit(c)))
    {
      e.Handled = true;
      if (e.Text.Contains('.') && !autoAdvanced)
      {
        FocusPart(index + 1);
      }
      return;
    }

    // Per-octet validation (0–255).
    TextBox box = _parts[index];
    // Builds the text as it would be after this input replaces the selection; start and end may
    // come reversed, hence Min and Abs. With "25" and "6" typed at the end, "256" exceeds 255 and
    // is refused.
    int replaceLength = Math.Abs(box.SelectionEnd - box.SelectionStart);
    string current = box.Text ?? string.Empty;
    int selStart = Math.Min(box.SelectionStart, box.SelectionEnd);
    string next = current.Remove(selStart, replaceLength).Insert(selStart, e.Text);
    if (next.Length > 3 || !IsValidOctet(next))
    {
      e.Handled = true;
    }
  }

  // Auto-advance is IP-specific: no need to wait for more keystrokes.
  private void OnPartTextChanged(int index)
  {
    if (_suppressTextChanged)
    {
      return;
    }

    string raw = _parts[index].Text ?? string.Empty;
    string sanitized = IpAddressViewModel.SanitizeOctet(raw);
    // Writes back the sanitized text; that write is suppressed from re-entering here, and this
    // pass then ends without advancing.
    if (sanitized != raw)
    {
      SetPartText(index, sanitized);
      return;
    }

    // The last box never advances.
    if (sanitized.Length >= 3 && index < _parts.Length - 1)
    {
      FocusPart(index + 1);
      _autoAdvanced = true;
    }
  }

  private void SetPartText(int index, string value)
  {
    _suppressTextChanged = true;
    try
    {
      TextBox box = _parts[index];
      // Skips assigning an unchanged value so no extra TextChanged fires.
      if (box.Text != value)
      {
        box.Text = value;
      }
      if (DataContext is IpAddressViewModel vm)
      {
        switch (index)
        {
          case 0: vm.Part1 = value; break;
          case 1: vm.Part2 = value; break;
          case 2: vm.Part3 = value; break;
          case 3: vm.Part4 = value; break;
        }
      }
    }
    finally
    {
      // Reset in finally so a throwing view-model setter cannot leave TextChanged handling
      // switched off.
      _suppressTextChanged = false;
    }
  }

  private void FocusPart(int index, bool selectAll = true, bool caretAtEnd = false)
  {
    // Out-of-range indexes are ignored, so callers can pass index + 1 or index - 1 without checks.
    if (index < 0 || index >= _parts.Length)
    {
      return;
    }

    TextBox box = _parts[index];
    box.Focus();
    Dispatcher.UIThread.Post(() =>
    {
      if (selectAll)
      {
        box.SelectAll();
      }
      else
      {
        int len = box.Text?.Length ?? 0;
        box.CaretIndex = caretAtEnd ? len : 0;
      }
    }, DispatcherPriority.Input);
  }

  /// <summary>
  /// Empty counts as valid so a box can be cleared; the three-character limit is checked by the
  /// caller.
  /// </summary>
  private static bool IsValidOctet(string text)
  {
    if (string.IsNullOrEmpty(text))
    {
      return true;
    }

    return int.TryParse(text, out int value) && value >= 0 && value <= 255;
  }
}
