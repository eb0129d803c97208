/*
 * Draws the editing background of a document: one white, clipped cell per row and column reported
 * by a DocumentViewModel, separated by empty spacing tracks. The grid subscribes to whichever view
 * model arrives as DataContext and rebuilds everything from scratch when the DataContext changes
 * or when one of the listed layout properties changes. Track sizes are star values, so only their
 * ratios matter, and each cell binds its clip and background image to the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using Norlenex.Document.Views;
using Norlenex.Document.Views.ViewModels;
using AvaloniaShapes = Avalonia.Controls.Shapes;

namespace Norlenex.Document.Views.Edit
{
    public class EditBackgroundGridView : Grid
    {
        public EditBackgroundGridView()
        {
            this.PropertyChanged += EditBackgroundGridView_PropertyChanged;
        }

        private DocumentViewModel _docmentViewModel = null;
        /// <summary>
        /// Unhooks the previously held model before hooking the new one, so only one model drives
        /// rebuilds.
        /// </summary>
        private void EditBackgroundGridView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property.Name == nameof(DataContext))
            {
                if(_docmentViewModel!=null)
                {
                    _docmentViewModel.PropertyChanged -= DocViewModel_PropertyChanged;
                }
                if(this.DataContext is DocumentViewModel docViewModel)
                {
                    _docmentViewModel = docViewModel;
                    // Remove-then-add avoids a second handler when the same model is assigned
                    // again.
                    docViewModel.PropertyChanged -= DocViewModel_PropertyChanged;
                    docViewModel.PropertyChanged += DocViewModel_PropertyChanged;
                }
                UpdateUI();
            }
        }

        /// <summary>
        /// Only notifications whose PropertyName is in this list trigger a rebuild; all others are
        /// ignored.
        /// </summary>
        static List<string> _backgroundRelactivePropertys = new List<string>()
        {
            "ColumnCount", "RowCount", "RowColumnCombination", "Width", "Height", "RowSpace","ColumnSpace"
        };

        private void DocViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(_backgroundRelactivePropertys.Contains(e.PropertyName))
            {
                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            this.Children.Clear();
            this.RowDefinitions.Clear();
            this.ColumnDefinitions.Clear();
            if (this._docmentViewModel is DocumentViewModel docViewModel)
            {
                var rowCount = docViewModel.EditRowCount;
                var columnCount = docViewModel.EditColumnCount;
                // With one row no row definitions are added and the single cell fills the whole
                // height; columns behave the same way.
                if (rowCount > 1)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (i != 0)
                        {
                            // Example: three rows with RenderHeight 100 and RowSpace 10 give
                            // tracks 100:10:100:10:100 times LayoutScale; the scale multiplies
                            // every track, so the split of height stays the same.
                            RowDefinition? rowDef0 = new RowDefinition()
                            {
                                Height = new GridLength(docViewModel.RowSpace * docViewModel.LayoutScale, GridUnitType.Star),
                            };
                            this.RowDefinitions.Add(rowDef0);
                        }

                        RowDefinition rowDef = new RowDefinition()
                        {
                            Height = new GridLength(docViewModel.RenderHeight * docViewModel.LayoutScale, GridUnitType.Star),
                        };
                        this.RowDefinitions.Add(rowDef);
                    }
                }

                if (columnCount > 1)
                {
                    for (int i = 0; i < columnCount; i++)
                    {
                        if (i != 0)
                        {
                            ColumnDefinition? colDef0 = new ColumnDefinition()
                            {
                                Width = new GridLength(docViewModel.ColumnSpace * docViewModel.LayoutScale, GridUnitType.Star),
                            };
                            this.ColumnDefinitions.Add(colDef0);
                        }
                        ColumnDefinition? colDef = new ColumnDefinition()
                        {
                            Width = new GridLength(docViewModel.RenderWidth * docViewModel.LayoutScale, GridUnitType.Star),
                        };
                        this.ColumnDefinitions.Add(colDef);
                    }
                }


                // A row or column count of zero leaves the grid empty.
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < columnCount; j++)
                    {
                        var border = new Border()
                        {
                            Background = Brushes.White,
                            BorderThickness = new Thickness(0)
                        };
                        // Clip comes from the view model's ShapeGeometry, resolved through the
                        // DataContext assigned below.
                        border.Bind(AvaloniaShapes.Rectangle.ClipProperty, new Binding("ShapeGeometry"));
                        var bgImage = new Avalonia.Controls.Image()
                        {
                            Stretch = Stretch.Fill
                        };
                        border.Child = bgImage;
                        var bgImageSourceBinding = new Binding()
                        {
                            Mode = BindingMode.OneWay,
                            Path = "BackgroundImage",
                        };
                        // The image inherits this DataContext, so both bindings resolve against
                        // the document view model.
                        border.DataContext = docViewModel;
                        bgImage.Bind(Avalonia.Controls.Image.SourceProperty, bgImageSourceBinding);
                        // 计算 Grid 主行的索引（跳过间距行）
                        var rowIndex = i * 2;
                        // Cells take even indices 0, 2, 4 and so on, so the odd spacing tracks
                        // stay empty; with a single row or column, index 0 is the grid's implicit
                        // track.
                        var colIndex = j * 2;
                        Grid.SetRow(border, rowIndex);
                        Grid.SetColumn(border, colIndex);
                        this.Children.Add(border);
                    }
                }
            }
        }
    }
}
