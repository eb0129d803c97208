/*
 * Builds, in code, the view for one template item in the industry template dialog: a themed border
 * and grid holding a button whose content is a preview image above the template's name and size.
 * Double-tapping the button runs an open command, and its context menu offers open, storage and
 * download commands. Bindings without an explicit source are resolved by name against the item's
 * DataContext. Themes are looked up by resource key, so those resources must be reachable from the
 * dialog when the view is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using norlenex.Editor.ViewModels;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    /// <summary>
    /// 行业模板对话框
    /// </summary>
    public partial class IndustryTemplateDialog : Controls.SimpleWindow
    {
        private ControlTheme GetTheme(string key)
        {
            // The cast throws if the resource found under the key is not a ControlTheme.
            return (ControlTheme)this.FindResource(key);
        }

        /// <summary>
        /// 构建模板项视图
        /// </summary>
        private Control BuildTemplateItem()
        {
            var rootBorder = new Border
            {
                Theme = GetTheme("Cloud.Options.Template.Item.Root.Border.Style")
            };

            var rootGrid = new Grid
            {
                Theme = GetTheme("Home.Options.Template.Item.Root.Grid.Style")
            };
            rootBorder.Child = rootGrid;

            var itemButton = new EasyColorButton
            {
                Theme = GetTheme("Cloud.Template.Item.Button.Style")
            };
            rootGrid.Children.Add(itemButton);

            // 双击打开模板，参数为所在窗口
            var openAction = new InvokeCommandAction();
            openAction.Bind(InvokeCommandAction.CommandProperty, new ReflectionBinding("OpenWithParaCommand"));
            // The action is not itself in the visual tree, so itemButton is passed as the anchor.
            // The nearest ancestor Window of the button becomes the command parameter for
            // OpenWithParaCommand.
            BindingOperations.Apply(openAction, InvokeCommandAction.CommandParameterProperty, new ReflectionBinding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            }.Initiate(openAction, InvokeCommandAction.CommandParameterProperty, itemButton)!);
            // The trigger subscribes to the button's event by its name string, so the name must
            // match a real routed event. It then runs openAction on every double tap.
            var doubleTappedTrigger = new EventTriggerBehavior { EventName = "DoubleTapped" };
            doubleTappedTrigger.Actions.Add(openAction);
            Interaction.GetBehaviors(itemButton).Add(doubleTappedTrigger);

            // 右键菜单
            var contextMenu = new ContextMenu();
            itemButton.ContextMenu = contextMenu;

            var openMenuItem = new MenuItem();
            // The context menu shares the button's DataContext, so these commands resolve on the
            // same item view model as the double-tap action.
            openMenuItem.Bind(MenuItem.CommandProperty, new ReflectionBinding("OpenCommand"));
            // Binding to a resource observable, rather than reading the resource once, lets the
            // header follow later changes to that resource.
            openMenuItem.Bind(MenuItem.HeaderProperty, openMenuItem.GetResourceObservable("Home.Option.ContentMenu.Open.SharedFiles"));
            contextMenu.Items.Add(openMenuItem);

            var storageMenuItem = new MenuItem();
            storageMenuItem.Bind(MenuItem.CommandProperty, new ReflectionBinding("CloudStorageCommand"));
            storageMenuItem.Bind(MenuItem.HeaderProperty, storageMenuItem.GetResourceObservable("Home.Option.ContentMenu.Storage.SharedFiles"));
            // Visibility comes from the global AppViewModel rather than the item. The storage
            // entry is shown only while User.IsLoginEnabled is true.
            storageMenuItem.Bind(Visual.IsVisibleProperty, new ReflectionBinding
            {
                Source = AppViewModel.Instance,
                Path = "User.IsLoginEnabled",
                Mode = BindingMode.OneWay
            });
            contextMenu.Items.Add(storageMenuItem);

            var downloadMenuItem = new MenuItem();
            downloadMenuItem.Bind(MenuItem.CommandProperty, new ReflectionBinding("DownloadCommand"));
            downloadMenuItem.Bind(MenuItem.HeaderProperty, downloadMenuItem.GetResourceObservable("Home.Option.ContentMenu.Download.SharedFiles"));
            contextMenu.Items.Add(downloadMenuItem);

            // 按钮内容：预览图 + 描述
            var contentGrid = new Grid();
            // The image row takes whatever height remains after the auto-sized description row is
            // measured.
            contentGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
            contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            itemButton.Content = contentGrid;

            var imageBorder = new ClippedBorder
            {
                Theme = GetTheme("Cloud.Options.Template.Item.ImageBorder.Style")
            };
            Grid.SetRow(imageBorder, 0);
            contentGrid.Children.Add(imageBorder);

            var previewImage = new Image
            {
                Margin = new Thickness(5),
                Theme = GetTheme("Home.Options.Template.Item.Image.Style")
            };
            previewImage.Bind(Image.SourceProperty, new ReflectionBinding("PreviewImage"));
            imageBorder.Child = previewImage;

            var descPanel = new StackPanel
            {
                Theme = GetTheme("Cloud.Options.Template.Item.Desc.StackPanel.Style")
            };
            Grid.SetRow(descPanel, 1);
            contentGrid.Children.Add(descPanel);

            var nameText = new TextBlock
            {
                Theme = GetTheme("Home.Options.Template.Item.Name.Button.TextBlock.Style")
            };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            descPanel.Children.Add(nameText);

            var sizeText = new TextBlock
            {
                Theme = GetTheme("Cloud.Options.Template.Item.Size.Button.TextBlock.Style")
            };
            // F0 rounds each value to a whole number. For example, a Width of 210.4 and a Height
            // of 297.6 display as "210mm × 298mm".
            sizeText.Bind(TextBlock.TextProperty, new MultiBinding
            {
                Mode = BindingMode.OneWay,
                StringFormat = "{0:F0}mm × {1:f0}mm",
                Bindings =
                {
                    new ReflectionBinding("Width"),
                    new ReflectionBinding("Height")
                }
            });
            descPanel.Children.Add(sizeText);

            // The border is returned as the root; the caller must supply the item DataContext that
            // all the unsourced bindings rely on.
            return rootBorder;
        }
    }
}
