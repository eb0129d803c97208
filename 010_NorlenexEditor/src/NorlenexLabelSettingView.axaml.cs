/*
 * Restricts what can enter the title text box. Typed text is accepted only if it forms a valid
 * file name, and pastes are cancelled. The constructor attaches both handlers, and Dispose
 * detaches the paste handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using norlenex.Util;

namespace norlenex.Editor;
public partial class NorlenexLabelSettingView : UserControl, IDisposable
{
    /// <summary>
    /// Keeps the delegate that was registered, but Dispose removes every paste handler on the title
    /// box, not just this one.
    /// </summary>
    private DataObjectHelper.DataObjectPastingEventHandler? _titlePasteHandler;
    
    public NorlenexLabelSettingView()
    {
        InitializeComponent();
        
        TitleTextBox.TextInput += TitleTextBox_PreviewTextInput;
        
        _titlePasteHandler = CheckPasteFormat;
        DataObjectHelper.AddPastingHandler(TitleTextBox, _titlePasteHandler);
    }

    private void TitleTextBox_PreviewTextInput(object? sender, TextInputEventArgs e)
    {
        // Typing "a" passes, while a character from the platform's invalid file name set marks the
        // input handled.
        if (!IsValidFileName(e.Text))
        {
            e.Handled = true;
        }
    }

    private void CheckPasteFormat(object? sender, DataObjectHelper.DataObjectPastingEventArgs e)
    {
        try
        {
            var dataType = e.Data.GetType();
            // Set on every paste whatever its data type; only an exception while reading the data
            // skips it.
            e.Cancel = true; //cancel the default paste action
        }
        catch (Exception exception)
        {
            Log.Error($"Error:{exception}");
        }
    }

    private bool IsValidFileName(string? fileName)
    {
        try
        {
            bool result = true;
            // Empty text yields false; null also ends up false, through the logging catch below.
            if (string.IsNullOrEmpty(fileName))
            {
                result = false;
            }
            foreach (var c in fileName)
            {
                if (Path.GetInvalidFileNameChars().Contains(c))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
            return false;
        }
    }
    
    public void Dispose()
    {
        DataObjectHelper.RemoveAllPastingHandlers(TitleTextBox);
    }
}
