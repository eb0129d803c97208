/*
 * Defines a user control that has two styled properties, IsActive and Message. Their CLR wrappers
 * read and write the Avalonia property store, so both can be bound or styled from markup. The
 * visual layout is loaded by InitializeComponent.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Transformation;

namespace norlenex.Editor.Controls;

public partial class Loading : UserControl
{
    /// <summary>
    /// IsActive defaults to false until it is set or bound.
    /// </summary>
    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<Loading, bool>(nameof(IsActive), false);

    public static readonly StyledProperty<string> MessageProperty =
        AvaloniaProperty.Register<Loading, string>(nameof(Message), "");

    public Loading()
    {
        InitializeComponent();
    }

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public string Message
    {
        get => GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }
}
