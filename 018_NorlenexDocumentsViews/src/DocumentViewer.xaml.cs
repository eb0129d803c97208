/*
 * Displays a document view model and applies three view-only changes driven by properties bound to
 * the DataContext: color inversion, an upside-down flip, and a mirror layout. The constructor
 * binds MirrorType (two-way), IsInvertColor and IsVerticalMirror to same-named DataContext
 * properties. Each property's change callback pushes the new value onto named XAML elements:
 * LayoutGrid and the control's Effect, VerticalMirrorTransfrom, or the grid placement of ItemsGrid
 * and MirrorGrid. Dispose tears this down by disposing the view model and clearing DataContext and
 * Content.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Utils;
using WPF.Effects;
using Norlenex.Documents.Views.Helpers;
using Norlenex.Documents.ViewModels;

#endregion

namespace Norlenex.Documents.Views
{
    public partial class DocumentViewer : UserControl, IDisposable
    {
        #region Property

        /// <summary>
        /// Change callbacks do not run for the default value, so until the bound value differs from
        /// NoMirror the layout is whatever the XAML sets.
        /// </summary>
        public static DependencyProperty MirrorTypeProperty =
            DependencyProperty.Register("MirrorType", typeof(MirrorType), typeof(DocumentViewer),
                                        new PropertyMetadata(MirrorType.NoMirror, OnMirrorTypeChanged));

        public static DependencyProperty IsInvertColorProperty =
            DependencyProperty.Register("IsInvertColor", typeof(bool), typeof(DocumentViewer),
                                        new PropertyMetadata(false, IsInvertColorChanged));

        public static DependencyProperty IsVerticalMirrorProperty
            = DependencyProperty.Register("IsVerticalMirrorProperty", typeof(bool), typeof(DocumentViewer),
                                          new PropertyMetadata(false, OnIsVerticalMirrorChanged));

        public MirrorType MirrorType
        {
            get { return (MirrorType)GetValue(MirrorTypeProperty); }

            // SetCurrentValue changes the value without replacing the constructor's binding;
            // because this binding is two-way, the new value is also written back to the
            // DataContext.
            set { SetCurrentValue(MirrorTypeProperty, value); }
        }

        public bool IsInvertColor
        {
            get { return (bool)GetValue(IsInvertColorProperty); }

            // This binding is one-way, so a value set through this wrapper stays only until the
            // DataContext property next changes and overrides it.
            set { SetCurrentValue(IsInvertColorProperty, value); }
        }

        public bool IsVerticalMirror
        {
            get { return (bool)GetValue(IsVerticalMirrorProperty); }

            set { SetCurrentValue(IsVerticalMirrorProperty, value); }
        }

        /// <summary>
        /// Inherits lets descendant elements read the value, and AffectsRender forces a re-render
        /// on change; unlike the other wrappers, the setter uses SetValue.
        /// </summary>
        public static readonly DependencyProperty Show690LineProperty =
    DependencyProperty.Register("Show690Line", // Property name. CLR wrapper needed
        typeof(bool),
        typeof(DocumentViewer),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        public bool Show690Line
        {
            get { return (bool)GetValue(Show690LineProperty); }  // Needed CLR wrapper
            set { SetValue(Show690LineProperty, value); }
        }
        #endregion Property

        public DocumentViewer()
        {
            InitializeComponent();

            // Bindings with no Source resolve against DataContext, so they follow whatever view
            // model is assigned later and stay inactive while it is null.
            Binding mirrorTypeBinding = new Binding();
            mirrorTypeBinding.Path = new PropertyPath("MirrorType");
            mirrorTypeBinding.Mode = BindingMode.TwoWay;
            this.SetBinding(MirrorTypeProperty, mirrorTypeBinding);

            Binding invertColorBinding = new Binding("IsInvertColor");
            this.SetBinding(IsInvertColorProperty, invertColorBinding);

            Binding verticalMirrorBinding = new Binding("IsVerticalMirror");
            this.SetBinding(IsVerticalMirrorProperty, verticalMirrorBinding);
        }

        private static void IsInvertColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DocumentViewer viewer = sender as DocumentViewer;
            // The effect and the white LayoutGrid background are switched on and off together;
            // when off, the background returns to Transparent.
            if (viewer.IsInvertColor == true)
            {
                viewer.LayoutGrid.Background = System.Windows.Media.Brushes.White;
                viewer.Effect = new InvertColorEffect();
            }
            else
            {
                viewer.LayoutGrid.Background = System.Windows.Media.Brushes.Transparent;
                viewer.Effect = null;
            }
        }

        private static void OnIsVerticalMirrorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DocumentViewer viewer = sender as DocumentViewer;
            // A ScaleY of -1 flips the content upside down and 1 restores it; only ScaleY is
            // touched, so any other part of the transform is left unchanged.
            if (viewer.IsVerticalMirror == true)
            {
                viewer.VerticalMirrorTransfrom.ScaleY = -1.0d;
            }
            else
            {
                viewer.VerticalMirrorTransfrom.ScaleY = 1.0d;
            }
        }

        private static void OnMirrorTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var viewer = sender as DocumentViewer;
            viewer.OnMirrorTypeChanged();
        }

        /// <summary>
        /// Treats the host as a two-by-two grid. For VerticalMirror, ItemsGrid spans two rows and
        /// one column, and MirrorGrid sits at row 0, column 1, also spanning two rows, so the panes
        /// are side by side. For HorizontalMirror, both span two columns and one row, and
        /// MirrorGrid moves to row 1, column 0, so the panes are stacked. ItemsGrid's own row and
        /// column are never set here.
        /// </summary>
        private void OnMirrorTypeChanged()
        {
            if (this.MirrorType == MirrorType.VerticalMirror)
            {
                Grid.SetRowSpan(ItemsGrid, 2);
                Grid.SetColumnSpan(ItemsGrid, 1);

                Grid.SetRowSpan(MirrorGrid, 2);
                Grid.SetColumnSpan(MirrorGrid, 1);

                Grid.SetRow(MirrorGrid, 0);
                Grid.SetColumn(MirrorGrid, 1);

                MirrorGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else if (this.MirrorType == MirrorType.HorizontalMirror)
            {
                Grid.SetRowSpan(ItemsGrid, 1);
                Grid.SetColumnSpan(ItemsGrid, 2);

                Grid.SetRowSpan(MirrorGrid, 1);
                Grid.SetColumnSpan(MirrorGrid, 2);

                Grid.SetRow(MirrorGrid, 1);
                Grid.SetColumn(MirrorGrid, 0);

                MirrorGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Any other value, NoMirror included, gives ItemsGrid the whole grid and collapses
                // MirrorGrid; MirrorGrid's position is left as it was, which has no effect while
                // it is collapsed.
                Grid.SetRowSpan(ItemsGrid, 2);
                Grid.SetColumnSpan(ItemsGrid, 2);
                MirrorGrid.Visibility = System.Windows.Visibility.Collapsed;

                // NaN restores automatic sizing, so any fixed size is dropped and ItemsGrid
                // stretches over all four cells.
                this.ItemsGrid.Width = double.NaN;
                this.ItemsGrid.Height = double.NaN;
            }
        }

        #region - Dispose -

        /// <summary>
        /// Disposes the view model only when DataContext is a DocumentViewModel, then clears
        /// DataContext, leaving the bindings with no source, and Content, which drops the visual
        /// tree. Exceptions are logged and swallowed, so callers never see a failure.
        /// </summary>
        public void Dispose()
        {
            try
            {
                DocumentViewModel viewmodel = this.DataContext as DocumentViewModel;
                if (viewmodel != null)
                {
                    viewmodel.Dispose();
                }

                this.DataContext = null;
                this.Content = null;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
        #endregion - Dispose -
    }
}
