/*
 * Builds the personal account window's item list in code. Each item is a three-row grid from
 * CreateItemGrid, with a header in row 0, a value or status in row 2, and a modify button whose
 * command, enabled state and text are bound by name. Texts and brushes come from resource keys
 * bound live through BindResource. Converters, geometries and control themes are looked up once
 * through StaticResource, so those keys must already resolve when the builders run. Data bindings
 * are reflection paths under "User" on the window's data context.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using norlenex.Editor.Controls;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
using Avalonia.Input;

namespace norlenex.Editor;

public partial class PersonalAccountView : SimpleWindow
{
    /// <summary>
    /// Builds the whole window in code. The resources (AddLayoutResources, which the constructor
    /// calls first) must be registered before any item is created, because the item builders look up converters and themes by key through
    /// StaticResource. The scroll content's right padding of 15 and the viewer's right margin of
    /// -15 cancel out, so the vertical scrollbar sits in the root's side margin instead of over the
    /// items.
    /// </summary>
    private void InitializeComponent()
    {
        BindResource(this, Window.TitleProperty, "PersonalAccountView.PersonalCenter");
        Width = 898d;
        Height = 800d;
        MinWidth = 500d;
        MinHeight = 400d;
        BindResource(this, TemplatedControl.BorderBrushProperty, "Panel.Background.LightLight");
        BindResource(this, TemplatedControl.ForegroundProperty, "Panel.Personal.Desc.Foreground");
        IconVisibility = false;
        BindResource(this, SimpleWindow.TitleBarBackgroundProperty, "Panel.Background.Transparent");
        TitleBarFontSize = 26d;
        TitleBarFontWeight = FontWeight.Bold;
        BindResource(this, SimpleWindow.TitleBarForegroundProperty, "Panel.Personal.Header.Foreground.Deep");
        TitleBarHeight = 100d;
        TitleMargin = new Thickness(68d, 0d, 0d, 0d);

        var background = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0d, 0d, RelativeUnit.Absolute),
            EndPoint = new RelativePoint(0d, 1d, RelativeUnit.Absolute)
        };
        background.GradientStops.Add(CreateGradientStop(0d, "Panel.Gradient.Background.Start.Light"));
        background.GradientStops.Add(CreateGradientStop(1d, "Panel.Gradient.Background.End"));
        Background = background;

        var items = new StackPanel();
        items.Children.Add(CreateProfilePictureItem());
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateTextItem(
            "PersonalAccountView.Nickname",
            new ReflectionBinding("User.Nick"),
            CreateModifyButton("NicknameEditCommand", "PersonalAccountView.Modify.Nickname", "CanNicknameEdit")));
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreatePasswordItem());
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateMobilePhoneItem());
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateWeChatItem());
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateTextItem(
            "PersonalAccountView.CompanyName",
            new ReflectionBinding("User.CompanyName"),
            CreateModifyButton("CompanyNameEditCommand", "PersonalAccountView.Modify.CompanyName", "CanCompanyNameEdit")));
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateTextItem(
            "PersonalAccountView.Industry",
            new ReflectionBinding("User.IndustryId")
            {
                Converter = StaticResource<IValueConverter>("IndustryIdToNameConverter"),
                Mode = BindingMode.OneWay
            },
            CreateModifyButton("IndustryChangeCommand", "PersonalAccountView.Modify.Industry", "CanIndustryChange")));
        items.Children.Add(CreateSeparator());
        items.Children.Add(CreateTextItem(
            "PersonalAccountView.CompanyAddress",
            new ReflectionBinding("User.CompanyAddress"),
            CreateModifyButton("CompanyAddressEditCommand", "PersonalAccountView.Modify.CompanyAddress", "CanCompanyAddressEdit")));

        var scrollContent = new Grid { Margin = new Thickness(0d, 0d, 15d, 0d) };
        scrollContent.Children.Add(items);

        var scrollViewer = new ScrollViewer
        {
            Margin = new Thickness(0d, 0d, -15d, 0d),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = scrollContent
        };

        var root = new Grid { Margin = new Thickness(68d, 100d, 68d, 40d) };
        root.Children.Add(scrollViewer);
        Content = root;
    }

    private Grid CreateProfilePictureItem()
    {
        // Auto content rows let both rows take the height of the icon and of the tip. The other
        // items pass a star height instead.
        var item = CreateItemGrid(new GridLength(0d, GridUnitType.Auto));

        var pictureGrid = new Grid();
        // Column 0 sizes itself to the bordered icon, and the header fills whatever width remains.
        pictureGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0d, GridUnitType.Auto) });
        pictureGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

        // UniformToFill keeps the image's aspect ratio and fills the whole area, so an image of
        // another shape extends past it on one axis.
        var profileIcon = new Image { Stretch = Stretch.UniformToFill };
        profileIcon.Bind(Image.SourceProperty, new ReflectionBinding("User.ProfileIcon"));
        ToolTip.SetTip(profileIcon, CreateProfileToolTip());

        var iconBorder = new ClippedBorder { Child = profileIcon };
        Grid.SetColumn(iconBorder, 0);
        // The theme comes from a one-time lookup. If the key is missing, the theme is null and the
        // border keeps its default look.
        iconBorder.Theme = StaticResource<ControlTheme>("ProFileIcon.Border.Style");
        pictureGrid.Children.Add(iconBorder);

        var header = CreateHeader("PersonalAccountView.ProfilePicture");
        Grid.SetColumn(header, 1);
        // Leaves a 17 px gap between the icon and the header text.
        header.Margin = new Thickness(17d, 0d, 0d, 0d);
        pictureGrid.Children.Add(header);

        AddToCell(item, pictureGrid, 0);

        // The tip uses 12 px text, smaller than the description style's default.
        var tip = CreateResourceDescription("PersonalAccountView.ProfilePicture.Tip");
        tip.FontSize = 12d;
        AddToCell(item, tip, 2);

        // The button gets no Grid.Row or Grid.Column here, so its place in the item comes from the
        // defaults or from its theme.
        item.Children.Add(CreateModifyButton("ProfilePictureUploadCommand", "PersonalAccountView.Modify.ProfilePicture", "CanProfilePictureUpload"));
        return item;
    }

    private static StackPanel CreateProfileToolTip()
    {
        // Each inline TextBlock is wrapped as an inline container and each string becomes a run.
        // The order label, space, ": ", space, value renders each line as "Username : name", and
        // the LineBreak puts the nickname on a second line.
        var names = new TextBlock();
        var inlines = names.Inlines!;
        inlines.Add(CreateResourceText("PersonalAccountView.Username"));
        inlines.Add(" ");
        inlines.Add(new TextBlock { Text = ": " });
        inlines.Add(" ");
        inlines.Add(CreateBoundText("User.DisPlayName"));
        inlines.Add(new LineBreak());
        inlines.Add(CreateResourceText("PersonalAccountView.Nickname"));
        inlines.Add(" ");
        inlines.Add(new TextBlock { Text = ": " });
        inlines.Add(" ");
        inlines.Add(CreateBoundText("User.Nick"));

        // A new panel is built on every call, so the tooltip content belongs to a single icon.
        var toolTip = new StackPanel();
        toolTip.Children.Add(names);
        return toolTip;
    }

    private Grid CreatePasswordItem()
    {
        var item = CreateItemGrid(new GridLength(1d, GridUnitType.Star));

        var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
        headerPanel.Children.Add(CreateHeader("LoginView.Password"));
        AddToCell(item, headerPanel, 0);

        // The password is never bound. The item always shows the same six-dot mask, whatever the
        // account holds.
        var maskedPassword = CreateDescription();
        maskedPassword.FontSize = 12d;
        maskedPassword.Text = "●●●●●●";
        // Setting the tip to null leaves the mask without a tooltip.
        ToolTip.SetTip(maskedPassword, null);
        AddToCell(item, maskedPassword, 2);

        item.Children.Add(CreateModifyButton("PasswordUpdateCommand", "PersonalAccountView.Modify.Password", "CanPasswordUpdate"));
        return item;
    }

    private Grid CreateMobilePhoneItem()
    {
        var item = CreateItemGrid(new GridLength(1d, GridUnitType.Star));
        AddToCell(item, CreateHeader("LoginView.MobilePhone"), 0);

        // Both status panels go into the same cell of this grid and overlap. Their visibility
        // bindings on HasBoundPhone decide which one shows.
        var status = new Grid();
        status.Children.Add(CreateStatusPanel("User.HasBoundPhone", false, CreateResourceDescription("PersonalAccountView.ThreeAccount.Tip.UnBind")));

        var phoneNumber = CreateDescription();
        phoneNumber.Bind(TextBlock.TextProperty, new ReflectionBinding("User.PhoneNumber"));
        // The tooltip shows the number with its region code prefixed.
        ToolTip.SetTip(phoneNumber, CreatePhoneToolTip());
        status.Children.Add(CreateStatusPanel("User.HasBoundPhone", true, phoneNumber));

        AddToCell(item, status, 2);

        item.Children.Add(CreateModifyButton("MobilePhoneChangeCommand", "PersonalAccountView.Modify.MobilePhone", "CanMobilePhoneChange"));
        return item;
    }

    private static StackPanel CreatePhoneToolTip()
    {
        var regionCode = new TextBlock();
        // When HasPhoneRegionCode is false, the whole prefix block is hidden and only the number
        // remains. For region code 1, the block reads "+ 1" followed by two spaces, and then comes
        // the number.
        regionCode.Bind(Visual.IsVisibleProperty, new ReflectionBinding("User.HasPhoneRegionCode") { Mode = BindingMode.OneWay });
        var inlines = regionCode.Inlines!;
        inlines.Add(new TextBlock { Text = "+" });
        inlines.Add(" ");
        inlines.Add(CreateBoundText("User.PhoneRegionCode"));
        inlines.Add(" ");
        inlines.Add(new TextBlock { Text = " " });

        var toolTip = new StackPanel { Orientation = Orientation.Horizontal };
        toolTip.Children.Add(regionCode);
        toolTip.Children.Add(CreateBoundText("User.PhoneNumber"));
        return toolTip;
    }

    private Grid CreateWeChatItem()
    {
        var item = CreateItemGrid(new GridLength(1d, GridUnitType.Star));
        AddToCell(item, CreateHeader("PersonalAccountView.WeChat"), 0);

        var status = new Grid();
        // The unbound panel goes through the reverse converter and the bound panel uses the flag
        // directly, so the two react in opposite ways to the same flag.
        status.Children.Add(CreateStatusPanel("User.HasBoundWeChat", false, CreateResourceDescription("PersonalAccountView.ThreeAccount.Tip.UnBind")));
        status.Children.Add(CreateStatusPanel("User.HasBoundWeChat", true, CreateResourceDescription("PersonalAccountView.ThreeAccount.Tip.Bound")));
        AddToCell(item, status, 2);

        var bindButton = CreateModifyButton("WeChatBindCommand", "PersonalAccountView.Modify.WeChat", "CanWeChatBind");
        // The button's visibility uses the same flag and converter as the unbound status panel, so
        // the button shows and hides together with that panel.
        bindButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("User.HasBoundWeChat")
        {
            Converter = StaticResource<IValueConverter>("ReverseBoolToVisibilityConverter"),
            Mode = BindingMode.OneWay
        });
        item.Children.Add(bindButton);
        return item;
    }

    /// <summary>
    /// Shared by nickname, company name, industry and address. The caller builds the value binding,
    /// which lets the industry item add its converter and one-way mode.
    /// </summary>
    private Grid CreateTextItem(string headerKey, ReflectionBinding valueBinding, EasyColorButton modifyButton)
    {
        var item = CreateItemGrid(new GridLength(1d, GridUnitType.Star));
        AddToCell(item, CreateHeader(headerKey), 0);

        var value = CreateDescription();
        value.Bind(TextBlock.TextProperty, valueBinding);
        AddToCell(item, value, 2);

        item.Children.Add(modifyButton);
        return item;
    }

    private StackPanel CreateStatusPanel(string hasBoundPath, bool bound, TextBlock text)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        // OneWay because IsVisible is display-only and must never write back into the account.
        var visibility = new ReflectionBinding(hasBoundPath) { Mode = BindingMode.OneWay };
        if (!bound)
        {
            // Only the unbound variant converts the flag. The bound variant feeds HasBound
            // straight into IsVisible.
            visibility.Converter = StaticResource<IValueConverter>("ReverseBoolToVisibilityConverter");
        }
        panel.Bind(Visual.IsVisibleProperty, visibility);

        var icon = new Path
        {
            Width = 16d,
            Height = 16d,
            VerticalAlignment = VerticalAlignment.Center,
            Data = StaticResource<Geometry>(bound ? "Geometrys.Icons.Account.Bound" : "Geometrys.Icons.Account.NotBound"),
            Stretch = Stretch.Uniform,
            StrokeThickness = 0d
        };
        // The icon geometry and its fill brush are both chosen by the same bound argument, so the
        // ok and warn looks never mix.
        BindResource(icon, Shape.FillProperty, bound ? "Panel.Tip.Background.Ok" : "Panel.Tip.Background.Warn");
        panel.Children.Add(icon);

        // This mutates the caller's TextBlock, leaving 6 px between the icon and the text.
        text.Margin = new Thickness(6d, 0d, 0d, 0d);
        panel.Children.Add(text);
        return panel;
    }

    private EasyColorButton CreateModifyButton(string commandPath, string textKey, string canExecutePath)
    {
        var button = new EasyColorButton();
        // The command is bound by path name, and its enabled state comes from a separate Can
        // property, bound one way.
        button.Bind(Button.CommandProperty, new ReflectionBinding(commandPath));
        BindResource(button, ContentControl.ContentProperty, textKey);
        button.Bind(InputElement.IsEnabledProperty, new ReflectionBinding(canExecutePath) { Mode = BindingMode.OneWay });
        button.Theme = StaticResource<ControlTheme>("modify.Button.Style");
        // The tooltip repeats the button's own resource text.
        BindResource(button, ToolTip.TipProperty, textKey);
        return button;
    }

    private TextBlock CreateHeader(string textKey)
    {
        var header = new TextBlock();
        BindResource(header, TextBlock.TextProperty, textKey);
        header.Theme = StaticResource<ControlTheme>("header.Textbloock.Style");
        return header;
    }

    private TextBlock CreateDescription()
    {
        return new TextBlock { Theme = StaticResource<ControlTheme>("desc.Textbloock.Style") };
    }

    private TextBlock CreateResourceDescription(string textKey)
    {
        var description = CreateDescription();
        BindResource(description, TextBlock.TextProperty, textKey);
        return description;
    }

    /// <summary>
    /// Column 0 gets 60% of the width and column 1 gets 40%, for example 300 px and 200 px of a 500
    /// px item. Row 1 is a fixed 7 px spacer between the header row and the value row. Both content
    /// rows share the height the caller passes.
    /// </summary>
    private static Grid CreateItemGrid(GridLength contentRowHeight)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = contentRowHeight });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(7d, GridUnitType.Pixel) });
        grid.RowDefinitions.Add(new RowDefinition { Height = contentRowHeight });
        return grid;
    }

    private static Rectangle CreateSeparator()
    {
        // The separator is 1 px high with 15 px margins above and below, so each one takes 31 px
        // of height.
        var separator = new Rectangle
        {
            Height = 1d,
            Margin = new Thickness(0d, 15d, 0d, 15d),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            StrokeThickness = 0d
        };
        BindResource(separator, Shape.FillProperty, "Separator.Personal.Foreground.LightLight");
        return separator;
    }

    private GradientStop CreateGradientStop(double offset, string brushKey)
    {
        var stop = new GradientStop { Offset = offset };
        // GradientStop.Color needs a Color while the resource holds a brush, so the converter
        // extracts the color. The source is the brush found at build time with path ".", so a
        // later change of the resource under that key does not reach the stop, unlike the live
        // BindResource bindings.
        stop.Bind(GradientStop.ColorProperty, new ReflectionBinding
        {
            Source = this.FindResource(brushKey),
            Converter = StaticResource<IValueConverter>("SolidColorBrushToColorConverter"),
            Mode = BindingMode.OneWay,
            Path = "."
        });
        return stop;
    }

    private static TextBlock CreateResourceText(string textKey)
    {
        // Used inside the tooltips, where only the text is needed and no theme is applied.
        var text = new TextBlock();
        BindResource(text, TextBlock.TextProperty, textKey);
        return text;
    }

    private static TextBlock CreateBoundText(string path)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        return text;
    }

    /// <summary>
    /// Every call places the control in column 0 and only the row varies. None of the builders in
    /// this class put anything into column 1.
    /// </summary>
    private static void AddToCell(Grid grid, Control control, int row)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, 0);
        grid.Children.Add(control);
    }

    private T? StaticResource<T>(string key) where T : class
    {
        // The "as" cast yields null both for a missing key and for a resource of another type.
        // Callers assign that null without any check, and the value is never refreshed.
        return this.FindResource(key) as T;
    }

    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        // Subscribing to the resource observable makes the property follow later changes of the
        // resource under this key.
        target.Bind(property, target.GetResourceObservable(key));
    }
}
