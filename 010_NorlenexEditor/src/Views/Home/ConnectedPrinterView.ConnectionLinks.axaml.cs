/*
 * Builds a horizontal row of three hyperlink-style links for one printer item, each of which
 * invokes a command on the enclosing view's DataContext. Two links are shown or hidden by flags on
 * the item itself, and all three pass the item as the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using System.Reactive;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor.Views.Home;

public partial class ConnectedPrinterView : UserControl
{
    /// <summary>
    /// Visibility flags are read from the item's own DataContext, while commands are resolved from
    /// the nearest UserControl ancestor.
    /// </summary>
    private static Control BuildConnectionLinks()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };

        var connectText = new TextBlock { Margin = new Thickness(2, 2, 2, 2) };
        panel.Children.Add(connectText);
        // The reflection binding resolves IsEnableConnected by name at runtime against the item.
        connectText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEnableConnected"));
        connectText.Inlines!.Add(CreateAncestorCommandLink("DataContext.ManualConnectTCPCommand", "连接"));

        var disconnectText = new TextBlock { Margin = new Thickness(2, 2, 2, 2) };
        panel.Children.Add(disconnectText);
        disconnectText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsEnableOff"));
        disconnectText.Inlines!.Add(CreateAncestorCommandLink("DataContext.DisConnectTCPCommand", "断开"));

        var tcpText = new TextBlock { Margin = new Thickness(2, 2, 2, 2) };
        panel.Children.Add(tcpText);
        var tcpLink = new HyperlinkButton();
        tcpText.Inlines!.Add(tcpLink);
        tcpLink.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.ConnectTcpCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // A path-less binding passes the whole item DataContext as the parameter, so the command
        // knows which printer was clicked.
        tcpLink.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        var tcpLabel = new TextBlock();
        tcpLink.Content = tcpLabel;
        // The label comes from a resource lookup, unlike the fixed text of the other two links,
        // and this link has no visibility binding.
        tcpLabel.Bind(TextBlock.TextProperty, tcpLabel.GetResourceObservable("ConnectedPrinterView.Connect"));
        tcpLabel.TextDecorations = TextDecorationCollection.Parse("None");

        return panel;
    }

    private static HyperlinkButton CreateAncestorCommandLink(string commandPath, string text)
    {
        var link = new HyperlinkButton();
        // FindAncestor stops at the first UserControl found walking up the tree.
        link.Bind(Button.CommandProperty, new ReflectionBinding(commandPath)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        link.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        link.Content = new TextBlock
        {
            Text = text,
            TextDecorations = TextDecorations.Underline
        };
        return link;
    }
}
