/*
 * Keeps a selection overlay in step with two flags on an edit container. The overlay is asked for
 * only while the element is both selected and in select mode, and is removed as soon as either
 * flag drops. Both flags are styled properties, so OnPropertyChanged reacts whether a value comes
 * from a binding or from the CLR setters. Removal looks for an adorner layer under the visual root
 * and takes the current adorner out of it on a later Render-priority dispatcher pass, while any
 * guide lines are detached at once. Pointer presses on the adorner are passed on to subscribers
 * with the container as sender.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.Edit.Adorners;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Document.Views.Edit
{
    public class DocumentElementEditContainerBase : UserControl
    {
        /// <summary>
        /// Adorner that RemoveSelectedAdorner takes out of the layer; set back to null once it has
        /// been removed.
        /// </summary>
        DocumentElementAdorner _currentAdorner = null;
        #region IsSelected
        public static readonly StyledProperty<bool> IsSelectedProperty =
            AvaloniaProperty.Register<DocumentElementEditContainerBase, bool>("IsSelected", default,
            false, BindingMode.OneWay, null, null, default);
        public bool IsSelected
        {
            get => GetValue<bool>(IsSelectedProperty);
            // SetCurrentValue changes the value without replacing a binding on the property, so a
            // bound IsSelected keeps tracking its source.
            set => SetCurrentValue<bool>(IsSelectedProperty, value);
        }
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsSelectedProperty)
            {
                // Selecting while select mode is off falls into the removal branch, so the overlay
                // never shows outside select mode.
                if (change.GetNewValue<bool>() && IsSelectMode)
                {
                    ShowSelectedAdorner();
                }
                else
                {
                    RemoveSelectedAdorner();
                }
            }
            else if (change.Property == IsSelectModeProperty)
            {
                bool value = change.GetNewValue<bool>();
                // Entering select mode on an unselected element changes nothing; leaving select
                // mode always removes the overlay.
                if (value && IsSelected)
                {
                    ShowSelectedAdorner();
                }
                else if (!value)
                {
                    RemoveSelectedAdorner();
                }
            }
        }
        #endregion

        #region IsSelectMode
        public static readonly StyledProperty<bool> IsSelectModeProperty =
            AvaloniaProperty.Register<DocumentElementEditContainerBase, bool>("IsSelectMode", default,
            false, BindingMode.OneWay, null, null, default);
        public bool IsSelectMode
        {
            get => GetValue<bool>(IsSelectModeProperty);
            // The overlay is shown or removed in OnPropertyChanged, however the value was set.
            set
            {
                SetCurrentValue<bool>(IsSelectModeProperty, value);
            }
        }
        #endregion

        #region IsLocked
        public static readonly StyledProperty<bool> IsLockedProperty =
            AvaloniaProperty.Register<DocumentElementEditContainerBase, bool>("IsLocked", default, false, BindingMode.OneWay, null, null, default);
        public bool IsLocked
        {
            get => GetValue<bool>(IsLockedProperty);
            set
            {
                SetCurrentValue<bool>(IsLockedProperty, value);
            }
        }
        #endregion

        #region Adorner Mouse Left Button Down
        public event EventHandler<PointerEventArgs> AdornerMouseLeftButtonDown;

        /// <summary>
        /// Handlers receive the container, not the original pointer source, as sender; the event
        /// arguments are passed on unchanged.
        /// </summary>
        public void RaiseMouseDownEvent(object sender, PointerPressedEventArgs args)
        {
            if (AdornerMouseLeftButtonDown != null)
            {
                AdornerMouseLeftButtonDown(this, args);
            }
        }
        #endregion

        SelectedDocumentElementAdorner _adorner;
        protected SelectedDocumentElementAdorner Adorner { get => _adorner; }

        public virtual void ShowSelectedAdorner()
        {
            var visualRoot = this.VisualRoot;
        }

        public virtual void RemoveSelectedAdorner()
        {
            Visual? visualRoot = VisualRoot as Visual;
            // Without a visual root the method returns before the guide-line step, so the guide
            // lines stay attached as well.
            if (visualRoot == null)
            {
                return;
            }

            // Prefers a DocumentAdornerLayer and otherwise falls back to the first Canvas found
            // below the root.
            Panel? adornerLayer = visualRoot.FindDescendantOfType<DocumentAdornerLayer>();
            if (adornerLayer == null)
            {
                adornerLayer = visualRoot.FindDescendantOfType<Canvas>();
            }

            if (adornerLayer != null && _currentAdorner != null)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    // Re-checked inside the posted action because the field can change between
                    // posting and running.
                    if (_currentAdorner != null && adornerLayer != null)
                    {
                        adornerLayer.Children.Remove(_currentAdorner);
                        _currentAdorner = null;
                    }

                    // 强制刷新布局
                    adornerLayer.InvalidateArrange();
                    adornerLayer.InvalidateVisual();
                    visualRoot.InvalidateVisual();
                }, DispatcherPriority.Render);
            }

            // Guide lines are detached right away, while the adorner removal above waits for the
            // dispatcher.
            if (_guideLines != null)
            {
                _guideLines.Detach();
                _guideLines = null;
            }
        }

        internal GuideLines _guideLines;
    }
}
