/*
 * Builds in code the visual tree for one entry of the template list, with a themed border and grid
 * around a button that shows a preview image, a name and a size line. Double-tapping the button
 * invokes the `OpenWithParaCommand` binding, and its context menu offers open, cloud storage and
 * download commands. Path bindings resolve against the data context the item inherits, except for
 * the storage entry's visibility. Themes are looked up by resource key through `FindTheme`.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    /// <summary>
    /// 传入模板和模板预览模型
    /// </summary>
    public partial class NewLabelWindow : SimpleWindow
    {
        /// <summary>
        /// Returns null when the key is missing or the resource is not a `ControlTheme`, and
        /// assigning that null leaves the control without a theme.
        /// </summary>
        private ControlTheme? FindTheme(string key) => this.FindResource(key) as ControlTheme;

        /// <summary>
        /// 模板列表项
        /// </summary>
        private Control BuildTemplateItem()
        {
            var root = new Border { Theme = FindTheme("NewLabel.Options.Template.Item.Root.Border.Style") };
            var rootGrid = new Grid { Theme = FindTheme("Home.Options.Template.Item.Root.Grid.Style") };
            root.Child = rootGrid;

            var button = new EasyColorButton();
            rootGrid.Children.Add(button);
            // Registering for both the direct and bubble routes lets `TemplateItem_Click` run for
            // a click raised on the button itself and for one bubbling up from its content.
            button.AddHandler(Button.ClickEvent, TemplateItem_Click, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            button.Theme = FindTheme("NewLabel.Template.Item.Button.Style");

            var openAction = new InvokeCommandAction();
            BindThrough(button, openAction, InvokeCommandAction.CommandProperty, new ReflectionBinding { Path = "OpenWithParaCommand" });
            // The parameter resolves to the nearest `Window` ancestor, so it only has a value once
            // the item sits inside a window's visual tree.
            BindThrough(button, openAction, InvokeCommandAction.CommandParameterProperty, new ReflectionBinding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // The trigger subscribes to the button's event by its name string, so the name must
            // match a real event on the button.
            var doubleTapTrigger = new EventTriggerBehavior { EventName = "DoubleTapped" };
            doubleTapTrigger.Actions.Add(openAction);
            Interaction.GetBehaviors(button).Add(doubleTapTrigger);

            var contextMenu = new ContextMenu();
            button.ContextMenu = contextMenu;

            var openItem = new MenuItem();
            contextMenu.Items.Add(openItem);
            openItem.Bind(MenuItem.CommandProperty, new ReflectionBinding { Path = "OpenCommand" });
            // The header comes from a resource observable rather than a one-time lookup, so it
            // follows later changes to that resource.
            openItem.Bind(MenuItem.HeaderProperty, openItem.GetResourceObservable("Home.Option.ContentMenu.Open.SharedFiles"));

            var storageItem = new MenuItem();
            contextMenu.Items.Add(storageItem);
            storageItem.Bind(MenuItem.CommandProperty, new ReflectionBinding { Path = "CloudStorageCommand" });
            storageItem.Bind(MenuItem.HeaderProperty, storageItem.GetResourceObservable("Home.Option.ContentMenu.Storage.SharedFiles"));
            // This binding uses the shared `AppViewModel.Instance` as its source instead of the
            // item's data context, so the entry hides or shows with the user's login setting.
            storageItem.Bind(Visual.IsVisibleProperty, new ReflectionBinding
            {
                Source = AppViewModel.Instance,
                Path = "User.IsLoginEnabled",
                Mode = BindingMode.OneWay
            });

            var downloadItem = new MenuItem();
            contextMenu.Items.Add(downloadItem);
            downloadItem.Bind(MenuItem.CommandProperty, new ReflectionBinding { Path = "DownloadCommand" });
            downloadItem.Bind(MenuItem.HeaderProperty, downloadItem.GetResourceObservable("Home.Option.ContentMenu.Download.SharedFiles"));

            var contentGrid = new Grid();
            button.Content = contentGrid;
            // The star row gives the preview all height left over after the auto row has been
            // sized to fit the name and size text.
            contentGrid.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            var imageBorder = new ClippedBorder();
            contentGrid.Children.Add(imageBorder);
            Grid.SetRow(imageBorder, 0);
            imageBorder.Theme = FindTheme("NewLabel.Options.Template.Item.ImageBorder.Style");

            var previewImage = new Image { Margin = new Thickness(5) };
            imageBorder.Child = previewImage;
            previewImage.Bind(Image.SourceProperty, new ReflectionBinding { Path = "PreviewImage" });
            previewImage.Theme = FindTheme("Home.Options.Template.Item.Image.Style");

            var descPanel = new StackPanel();
            contentGrid.Children.Add(descPanel);
            Grid.SetRow(descPanel, 1);
            descPanel.Theme = FindTheme("Cloud.Options.Template.Item.Desc.StackPanel.Style");

            var nameText = new TextBlock();
            descPanel.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding { Path = "Name" });
            nameText.Theme = FindTheme("Home.Options.Template.Item.Name.Button.TextBlock.Style");

            var sizeText = new TextBlock();
            descPanel.Children.Add(sizeText);
            sizeText.Theme = FindTheme("Home.Options.Template.Item.Size.Button.TextBlock.Style");
            // Each value is rounded to a whole number by the `F0` format, so a `Width` of 50.4 and
            // a `Height` of 29.6 display as "50mm × 30mm".
            sizeText.Bind(TextBlock.TextProperty, new MultiBinding
            {
                Mode = BindingMode.OneWay,
                StringFormat = "{0:F0}mm × {1:f0}mm",
                Bindings =
                {
                    new ReflectionBinding { Path = "Width" },
                    new ReflectionBinding { Path = "Height" }
                }
            });

            // Only the outer border is returned, and the caller supplies the data context that
            // every path binding above reads from.
            return root;
        }
    }
}
