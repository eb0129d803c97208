/*
 * A ComboBox subclass that adds brush, padding, margin, corner-radius, popup-placement and tooltip
 * styled properties, keeps SelectionBoxItemTemplate in step with ItemTemplate, and forces
 * IsDropDownOpen to false when the dropdown closes or the control is disabled. The sync method
 * runs from two places: once after the template is applied, and again from OnPropertyChanged
 * whenever ItemTemplate changes or the selection template is cleared. Both closing paths consult
 * ComboBoxDropDownSync before writing false, and both write through SetCurrentValue.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Media;
using System;
using norlenex.Util;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// Nothing in this class reads the brush, thickness, radius, offset, placement or tooltip
    /// properties beyond their own accessors, so what they change on screen depends on the styles
    /// or template that bind to them.
    /// </summary>
    public class EasyColorComboBox:ComboBox
    {
        public EasyColorComboBox()
        {
            // The handler is attached to this control's own event, so it is raised only by this
            // instance and needs no detaching.
            DropDownClosed += OnDropDownClosedSync;
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // This runs after the base template is in place and only copies when the selection
            // template is still null and ItemTemplate is set. It covers an ItemTemplate assigned
            // before any change notification could seed the selection template.
            SyncSelectionBoxItemTemplate();
        }

        private void OnDropDownClosedSync(object? sender, EventArgs e)
        {
            // The helper gets the current open state and the target state false. Only when it
            // reports a mismatch is the property written, and SetCurrentValue changes the value
            // without replacing a binding or style that sets it.
            if (ComboBoxDropDownSync.NeedsCloseSync(IsDropDownOpen, false))
                SetCurrentValue(IsDropDownOpenProperty, false);
        }

        protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
        {
            // The base preparation runs first, so the clears below remove any local value set on
            // the container up to this point.
            base.PrepareContainerForItemOverride(container, item, index);
            if (container is ComboBoxItem comboBoxItem)
            {
                // With the local Background and BorderBrush cleared, these two values on each item
                // come from styles or the template. Containers that are not ComboBoxItem are left
                // as the base prepared them.
                comboBoxItem.ClearValue(TemplatedControl.BackgroundProperty);
                comboBoxItem.ClearValue(TemplatedControl.BorderBrushProperty);
            }
        }


        /// <summary>
        /// Each default brush is one SolidColorBrush created at registration and shared by every
        /// instance that does not set its own. All defaults here use alpha 255, so they are fully
        /// opaque. The Expand, MouseOver and ItemMouseOver foreground defaults have the same ARGB
        /// numbers but are separate brush objects.
        /// </summary>
        public static readonly StyledProperty<Brush> ExpandForegroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ExpandForeground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 105, 104, 127)));

        public Brush ExpandForeground
        {
            // Setting through this CLR property stores a local value, which takes precedence over
            // values from styles.
            get => GetValue(ExpandForegroundProperty);
            set => SetValue(ExpandForegroundProperty, value);
        }

        public static readonly StyledProperty<Brush> EditableForegroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(EditableForeground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 71, 70, 92)));

        public Brush EditableForeground

        {
            get => GetValue(EditableForegroundProperty);
            set => SetValue(EditableForegroundProperty, value);
        }

        public static readonly StyledProperty<Brush> MouseOverForegroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(MouseOverForeground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 105, 104, 127)));

        public Brush MouseOverForeground
        {
            get => GetValue(MouseOverForegroundProperty);
            set => SetValue(MouseOverForegroundProperty, value);
        }

        public static readonly StyledProperty<Brush> ItemMouseOverForegroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ItemMouseOverForeground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 105, 104, 127)));

        public Brush ItemMouseOverForeground
        {
            get => GetValue(ItemMouseOverForegroundProperty);
            set => SetValue(ItemMouseOverForegroundProperty, value);
        }

        public static readonly StyledProperty<Brush> DisableForegroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(DisableForeground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 178, 177, 199)));

        public Brush DisableForeground
        {
            get => GetValue(DisableForegroundProperty);
            set => SetValue(DisableForegroundProperty, value);
        }

        public static readonly StyledProperty<Brush> ExpandBackgroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ExpandBackground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 241, 243, 251)));

        public Brush ExpandBackground
        {
            get => GetValue(ExpandBackgroundProperty);
            set => SetValue(ExpandBackgroundProperty, value);
        }

        public static readonly StyledProperty<Brush> EditableBackgroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(EditableBackground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));

        public Brush EditableBackground
        {
            get => GetValue(EditableBackgroundProperty);
            set => SetValue(EditableBackgroundProperty, value);
        }

        public static readonly StyledProperty<Brush> MouseOverBackgroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(MouseOverBackground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 241, 243, 251)));

        public Brush MouseOverBackground
        {
            get => GetValue(MouseOverBackgroundProperty);
            set => SetValue(MouseOverBackgroundProperty, value);
        }

        public static readonly StyledProperty<Brush> ItemMouseOverBackgroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ItemMouseOverBackground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 216, 217, 228)));

        public Brush ItemMouseOverBackground
        {
            get => GetValue(ItemMouseOverBackgroundProperty);
            set => SetValue(ItemMouseOverBackgroundProperty, value);
        }

        public static readonly StyledProperty<Brush> DisableBackgroundProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(DisableBackground),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 230, 231, 239)));

        public Brush DisableBackground
        {
            get => GetValue(DisableBackgroundProperty);
            set => SetValue(DisableBackgroundProperty, value);
        }

        public static readonly StyledProperty<Brush> ExpandBorderBrushProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ExpandBorderBrush),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 241, 243, 251)));

        public Brush ExpandBorderBrush
        {
            get => GetValue(ExpandBorderBrushProperty);
            set => SetValue(ExpandBorderBrushProperty, value);
        }

        public static readonly StyledProperty<Brush> EditableBorderBrushProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(EditableBorderBrush),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));

        public Brush EditableBorderBrush
        {
            get => GetValue(EditableBorderBrushProperty);
            set => SetValue(EditableBorderBrushProperty, value);
        }

        public static readonly StyledProperty<Brush> MouseOverBorderBrushProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(MouseOverBorderBrush),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));

        public Brush MouseOverBorderBrush
        {
            get => GetValue(MouseOverBorderBrushProperty);
            set => SetValue(MouseOverBorderBrushProperty, value);
        }

        public static readonly StyledProperty<Brush> ItemMouseOverBorderBrushProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(ItemMouseOverBorderBrush),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 216, 217, 228)));

        public Brush ItemMouseOverBorderBrush
        {
            get => GetValue(ItemMouseOverBorderBrushProperty);
            set => SetValue(ItemMouseOverBorderBrushProperty, value);
        }

        public static readonly StyledProperty<Brush> DisableBorderBrushProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Brush>(
                nameof(DisableBorderBrush),
                defaultValue: new SolidColorBrush(Color.FromArgb(255, 230, 231, 239)));

        public Brush DisableBorderBrush
        {
            get => GetValue(DisableBorderBrushProperty);
            set => SetValue(DisableBorderBrushProperty, value);
        }

        /// <summary>
        /// Thickness order is left, top, right, bottom, so items get 14 on the left, 10 on the
        /// right and none above or below.
        /// </summary>
        public static readonly StyledProperty<Thickness> ItemPaddingProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Thickness>(
                nameof(ItemPadding),
                defaultValue: new Thickness(14, 0, 10, 0));

        public Thickness ItemPadding
        {
            get => GetValue(ItemPaddingProperty);
            set => SetValue(ItemPaddingProperty, value);
        }

        /// <summary>
        /// The default adds 3 on the left and 3 on the right, with no vertical margin.
        /// </summary>
        public static readonly StyledProperty<Thickness> EditTextBoxMarginProperty =
            AvaloniaProperty.Register<EasyColorComboBox, Thickness>(
                nameof(EditTextBoxMargin),
                defaultValue: new Thickness(3, 0, 3, 0));

        public Thickness EditTextBoxMargin
        {
            get => GetValue(EditTextBoxMarginProperty);
            set => SetValue(EditTextBoxMarginProperty, value);
        }

        /// <summary>
        /// TemplatedControl already has a CornerRadius member. This declaration hides it, so code
        /// typed as EasyColorComboBox reaches this property, while code typed as a base class
        /// reaches the inherited one.
        /// </summary>
        public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
            AvaloniaProperty.Register<EasyColorComboBox, CornerRadius>(
                nameof(CornerRadius),
                defaultValue: new CornerRadius(0, 0, 0, 0));

        /// <summary>
        /// All four corners default to 0, giving square corners unless a style or caller sets a
        /// value.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get => GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly StyledProperty<CornerRadius> PopupCornerRadiusProperty =
            AvaloniaProperty.Register<EasyColorComboBox, CornerRadius>(
                nameof(PopupCornerRadius),
                defaultValue: new CornerRadius(0, 0, 0, 0));

        public CornerRadius PopupCornerRadius
        {
            get => GetValue(PopupCornerRadiusProperty);
            set => SetValue(PopupCornerRadiusProperty, value);
        }

        /// <summary>
        /// Both popup offsets are doubles that default to 0, so the popup opens without any shift
        /// from its placement point.
        /// </summary>
        public static readonly StyledProperty<double> PopupHorizontalOffsetProperty =
            AvaloniaProperty.Register<EasyColorComboBox, double>(
                nameof(PopupHorizontalOffset),
                defaultValue: 0);

        public double PopupHorizontalOffset
        {
            get => GetValue(PopupHorizontalOffsetProperty);
            set => SetValue(PopupHorizontalOffsetProperty, value);
        }

        public static readonly StyledProperty<double> PopupVerticalOffsetProperty =
            AvaloniaProperty.Register<EasyColorComboBox, double>(
                nameof(PopupVerticalOffset),
                defaultValue: 0);

        public double PopupVerticalOffset
        {
            get => GetValue(PopupVerticalOffsetProperty);
            set => SetValue(PopupVerticalOffsetProperty, value);
        }

        /// <summary>
        /// The popup default is Bottom, which places the dropdown below the control.
        /// </summary>
        public static readonly StyledProperty<PlacementMode> PopupPlacementProperty =
            AvaloniaProperty.Register<EasyColorComboBox, PlacementMode>(
                nameof(PopupPlacement),
                defaultValue: PlacementMode.Bottom);

        public PlacementMode PopupPlacement
        {
            get => GetValue(PopupPlacementProperty);
            set => SetValue(PopupPlacementProperty, value);
        }

        /// <summary>
        /// This defaults to true, so a tooltip is enabled unless turned off.
        /// </summary>
        public static readonly StyledProperty<bool> IsShowToolTipProperty =
            AvaloniaProperty.Register<EasyColorComboBox, bool>(
                nameof(IsShowToolTip),
                defaultValue: true);

        public bool IsShowToolTip
        {
            get => GetValue(IsShowToolTipProperty);
            set => SetValue(IsShowToolTipProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            // The base handler runs first, and at most one of the three branches below acts on a
            // change.
            base.OnPropertyChanged(change);
            // Trace: ItemTemplate goes from A to B while the selection template is A, so it
            // becomes B. If the selection template was a different template C, it stays C.
            if (change.Property == ItemTemplateProperty)
                SyncSelectionBoxItemTemplate(change);
            else if (change.Property == SelectionBoxItemTemplateProperty && SelectionBoxItemTemplate == null)
                SyncSelectionBoxItemTemplate();
            else if (change.Property == IsEnabledProperty &&
                     ComboBoxDropDownSync.NeedsCloseOnDisabled(IsEnabled, IsDropDownOpen))
                SetCurrentValue(IsDropDownOpenProperty, false);
        }

        /// <summary>
        /// Copies ItemTemplate into SelectionBoxItemTemplate only when the selection template is
        /// unset, or is still the item template being replaced. A selection template set to
        /// something else is kept. Clearing ItemTemplate also clears a selection template that was
        /// copied from it.
        /// </summary>
        private void SyncSelectionBoxItemTemplate(AvaloniaPropertyChangedEventArgs? itemTemplateChange = null)
        {
            // Without change arguments there is nothing to copy when ItemTemplate is null. With
            // change arguments the method continues even for a null ItemTemplate, so that a
            // selection template copied from the old item template is set to null as well.
            if (ItemTemplate == null && itemTemplateChange == null) return;
            if (itemTemplateChange != null)
            {
                var oldTemplate = itemTemplateChange.GetOldValue<IDataTemplate?>();
                // The comparison is by reference. A selection template that is an equivalent but
                // separate instance of the old item template counts as custom and is kept.
                if (SelectionBoxItemTemplate == null || ReferenceEquals(SelectionBoxItemTemplate, oldTemplate))
                    SetCurrentValue(SelectionBoxItemTemplateProperty, ItemTemplate);
            }
            else if (SelectionBoxItemTemplate == null)
                SetCurrentValue(SelectionBoxItemTemplateProperty, ItemTemplate);
        }
    }
}
