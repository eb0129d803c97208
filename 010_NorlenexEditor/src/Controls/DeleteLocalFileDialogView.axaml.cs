/*
 * Supplies the content of a delete confirmation: a tip text plus an optional confirm option whose
 * text, visibility and checked state are styled properties. The constructor falls back to
 * localized resource strings for either text left null. ShowDialog hosts the control in an
 * OK/Cancel CustomMessageBox and returns the pressed button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Views;
using System.Threading.Tasks;

namespace norlenex.Editor.Controls;

public partial class DeleteLocalFileDialogView : CustomUserControl
{
    /// <summary>
    /// 要显示的提示语句
    /// </summary>
    public static readonly StyledProperty<string> DeleteTipTextProperty =
        AvaloniaProperty.Register<DeleteLocalFileDialogView, string>(nameof(DeleteTipText),
            defaultValue: string.Empty);
    /// <summary>
    /// 要显示的确认选项语句
    /// </summary>
    public static readonly StyledProperty<string> DeleteOptionTextProperty =
        AvaloniaProperty.Register<DeleteLocalFileDialogView, string>(nameof(DeleteOptionText),
            defaultValue: string.Empty);
    /// <summary>
    /// 是否显示选项
    /// </summary>
    public static readonly StyledProperty<bool> IsDeleteOptionVisibleProperty =
        AvaloniaProperty.Register<DeleteLocalFileDialogView, bool>(nameof(IsDeleteOptionVisible),
            defaultValue: true);
    /// <summary>
    /// 选项选中状态
    /// </summary>
    public static readonly StyledProperty<bool?> IsCheckedOptionProperty =
        AvaloniaProperty.Register<DeleteLocalFileDialogView, bool?>(nameof(IsCheckedOption),
            defaultValue: false);

    public string DeleteTipText
    {
        get => GetValue(DeleteTipTextProperty);
        set => SetValue(DeleteTipTextProperty, value);
    }

    public string DeleteOptionText
    {
        get => GetValue(DeleteOptionTextProperty);
        set => SetValue(DeleteOptionTextProperty, value);
    }

    public bool IsDeleteOptionVisible
    {
        get => GetValue(IsDeleteOptionVisibleProperty);
        set => SetValue(IsDeleteOptionVisibleProperty, value);
    }

    /// <summary>
    /// Nullable, so a bound three-state control may hold null here as well as true or false; it
    /// starts as false.
    /// </summary>
    public bool? IsCheckedOption
    {
        get => GetValue(IsCheckedOptionProperty);
        set => SetValue(IsCheckedOptionProperty, value);
    }



    public DeleteLocalFileDialogView(string deleteTipText = null, string deleteOptionText = null, bool showDeleteOption = true)
    {
        InitializeComponent();
        // Only null falls back to the resource string; an empty string passed in is kept and shows
        // no text.
        deleteTipText ??= norlenex.Util.ResourceUtil.GetString("Home.Option.ContentMenu.Delete.RecentFiles.MsgTip");
        DeleteTipText = deleteTipText;
        deleteOptionText ??= norlenex.Util.ResourceUtil.GetString("Home.Option.ContentMenu.Delete.RecentFiles.DeleteFile");
        DeleteOptionText = deleteOptionText;
        // With showDeleteOption false the option is hidden, but DeleteOptionText is still filled
        // from resources when null.
        IsDeleteOptionVisible = showDeleteOption;
    }

    public async Task<ButtonResult> ShowDialog(Window owner = null)
    {
        // This control becomes the message box content; the box is owned by the MainWindow taken
        // from the service provider, and GetRequiredService throws if none is registered.
        return await CustomMessageBox.ShowAsync(null, null, ButtonEnum.OkCancel, true, this,
            App.ServiceProvider.GetRequiredService<MainWindow>());
    }
}
