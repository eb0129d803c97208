/*
 * Lays out a white background tile for every row and column cell of the document, each showing the
 * document's BackgroundImage and clipped by ShapeGeometry. Subscribes to the DocumentViewModel in
 * DataContext and rebuilds the whole grid when one of the listed property names changes. Content
 * rows and columns alternate with spacing rows and columns, so the tiles sit only at even indices.
 * All track sizes are star weights, so the tiles and gaps share the available space in proportion
 * to the document's size and spacing values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Utils.MVVM;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Services;
using Utils;
using Norlenex.Documents.Properties;
using WPF.Controls;
using Norlenex.Documents.Models;
using System.Windows.Media.Effects;

namespace Norlenex.Documents.Views.Edit
{
    public class EditBackgroundGridView : Grid
    {
        private DocumentViewModel _docmentViewModel;

        /// <summary>
        /// Only these property names trigger a rebuild; any other PropertyChanged notification is
        /// ignored.
        /// </summary>
        private static List<string> _backgroundRelactivePropertys = new List<string>(){
            "ColumnCount",
            "RowCount",
            "RowColumnCombination",
            "Width",
            "Height",
            "RowSpace",
            "ColumnSpace"
        };

        public EditBackgroundGridView()
        {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(BackgroundGridView_DataContextChanged);
        }

        /// <summary>
        /// Unsubscribing from the previous view model first stops a replaced document from still
        /// triggering rebuilds.
        /// </summary>
        private void BackgroundGridView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_docmentViewModel != null)
            {
                _docmentViewModel.PropertyChanged -= new PropertyChangedEventHandler(DocViewModel_PropertyChanged);
            }

            var viewModel = this.DataContext as DocumentViewModel;
            if (viewModel != null)
            {
                _docmentViewModel = viewModel;
                viewModel.PropertyChanged -= new PropertyChangedEventHandler(DocViewModel_PropertyChanged);
                viewModel.PropertyChanged += new PropertyChangedEventHandler(DocViewModel_PropertyChanged);
            }
            UpdateUI();
        }

        private void DocViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_backgroundRelactivePropertys.Contains(e.PropertyName))
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Tiles and definitions are cleared first because each call builds the grid from scratch;
        /// otherwise repeated calls would pile up tiles.
        /// </summary>
        private void UpdateUI()
        {
            this.Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            var document = _docmentViewModel;
            if (document != null)
            {
                var rowCount = document.EditRowCount;
                var columnCount = document.EditColumnCount;
                // With a single row, no definitions are added and the grid's one implicit row
                // holds the tiles at index 0.
                if (rowCount > 1)
                {
                    for (int j = 0; j < rowCount; j++)
                    {
                        if (j != 0)
                        {
                            RowDefinition definitionSpace = new RowDefinition();
                            // Every weight is multiplied by LayoutScale, so the scale cancels out
                            // of the star ratios; a gap of 10 between rows 100 high still gets
                            // 1/21 of the height when there are two rows.
                            definitionSpace.Height = new GridLength(document.RowSpace * document.LayoutScale, GridUnitType.Star);
                            RowDefinitions.Add(definitionSpace);
                        }
                        RowDefinition definition = new RowDefinition();
                        definition.Height = new GridLength(document.RenderHeight * document.LayoutScale, GridUnitType.Star);
                        RowDefinitions.Add(definition);
                    }
                }
                if (columnCount > 1)
                {
                    for (int j = 0; j < columnCount; j++)
                    {
                        if (j != 0)
                        {
                            ColumnDefinition definition = new ColumnDefinition();
                            definition.Width = new GridLength(document.ColumnSpace * document.LayoutScale, GridUnitType.Star);
                            ColumnDefinitions.Add(definition);
                        }
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        columnDefinition.Width = new GridLength(document.RenderWidth * document.LayoutScale, GridUnitType.Star);
                        ColumnDefinitions.Add(columnDefinition);
                    }
                }
                for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
                    {
                        Border element = new Border();
                        element.Background = Brushes.White;
                        // Both this clip binding and the image's source binding resolve against
                        // the document view model, because the border's DataContext is set to it
                        // and the image inherits it.
                        element.SetBinding(ClipProperty, "ShapeGeometry");
                        element.BorderThickness = new Thickness(0);

                        Image imageElement = new Image();
                        imageElement.Stretch = Stretch.Fill;

                        element.Child = imageElement;

                        Binding binding = new Binding();
                        binding.Mode = BindingMode.OneWay;
                        binding.NotifyOnSourceUpdated = true;
                        binding.Path = new PropertyPath("BackgroundImage");
                        element.DataContext = document;
                        imageElement.SetBinding(Image.SourceProperty, binding);
                        // Doubling skips the interleaved spacing tracks: for 3 rows the
                        // definitions are content, gap, content, gap, content, and tiles land in
                        // rows 0, 2 and 4.
                        var newRowIndex = rowIndex * 2;
                        var newColumnIndex = columnIndex * 2;
                        SetRow(element, newRowIndex);
                        SetColumn(element, newColumnIndex);
                        this.Children.Add(element);
                    }
                }
            }
        }

    }
}
