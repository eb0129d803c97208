/*
 * Lets the user choose an Excel file and sheet, shows its rows in a grid, and on OK stores the
 * loaded table as the label's external data. The view model reads the file: ReadStart and
 * ReadCompleted lock and unlock the dialog while that runs, and each change of its Data property
 * rebuilds the grid columns. On OK the new table is compared cell by cell with the label's
 * existing one, and replacing a different table needs a Yes in a message box. For tube-marking and
 * TF980 labels, the editing paragraph is then notified and its first terminal cell is bound to the
 * first column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.ViewModels;
using norlenex.Editor.Controls;
using norlenex.Editor.Services;
using norlenex.Editor.ViewModels;
using System.ComponentModel;
using System.Data;
using System.Text;
using Norlenex.Document.Views.ViewModels.Terminals;
using norlenex.Util;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Platform.Storage;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace norlenex.Editor
{
    /// <summary>
    /// 外部数据对话框
    /// </summary>
    public partial class ExternalDataDialog : SimpleWindow
    {
        /// <summary>
        /// Set only by the two-argument constructor, so OK and the view model handlers expect that
        /// constructor to have been used.
        /// </summary>
        private LabelViewModel _label;
        private ExternalDataViewModel _viewModel;
        private IFileDialogService _dialogService;
        /// <summary>
        /// Builds only the controls; with no view model attached, the sheet selection handler
        /// returns early.
        /// </summary>
        public ExternalDataDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Imports an Excel sheet as the external data of the label (MainWindow's import command).
        /// </summary>
        public ExternalDataDialog(Window owner, LabelViewModel label) : this()
        {
            _label = label;
            // Each dialog owns a new view model, so no file path, sheets or table carry over from
            // an earlier import.
            _viewModel = new ExternalDataViewModel();
            _viewModel.ReadStart += _viewModel_ReadStart;
            _viewModel.ReadCompleted += _viewModel_ReadCompleted;
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            DataContext = _viewModel;
            KeyDown += ExternalDataDialog_KeyDown;
        }

        /// <summary>
        /// 读取数据完成
        /// </summary>
        private void _viewModel_ReadCompleted(object sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                // Re-enables the controls that ReadStart disabled, once the read finishes.
                SelectFileButton.IsEnabled = true;
                OkButton.IsEnabled = true;
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            });
        }

        /// <summary>
        /// 开始读取数据
        /// </summary>
        private void _viewModel_ReadStart(object sender, EventArgs e)
        {
            UIAction.Run(() =>
            {
                // While a file is being read, no second file can be picked and OK cannot take a
                // table that is only partly loaded.
                SelectFileButton.IsEnabled = false;
                OkButton.IsEnabled = false;
                this.Cursor = new Cursor(StandardCursorType.Wait);
            });
        }

        private void ExternalDataDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// 点击取消按钮
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击确定按钮
        /// </summary>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no table, or one with no rows, OK does nothing and the dialog stays open.
            if (_viewModel.DataTable == null)
            {
                return;
            }
            if (_viewModel.DataTable.Rows.Count < 1)
            {
                return;
            }

            if (_label.ExternalData != null)
            {
                var oldRows = _label.ExternalData.Rows;
                var newRows = _viewModel.DataTable.Rows;

                var oldColumns = _label.ExternalData.Columns;
                var newColumns = _viewModel.DataTable.Columns;

                // Cells are compared through ToString, so a numeric 1 and the text "1" count as
                // equal. Two 3×2 tables with matching text are the same, so no prompt appears and
                // the label keeps its existing table object.
                bool isSame = true;

                // A different row or column count alone marks the tables as different, without
                // looking at any cell.
                if (oldRows.Count == newRows.Count && oldColumns.Count == newColumns.Count)
                {
                    for (int i = 0; i < oldRows.Count; i++)
                    {
                        var oldRow = oldRows[i];
                        var newRow = newRows[i];

                        for (int j = 0; j < oldColumns.Count; j++)
                        {
                            string valOld = oldRow[j].ToString();
                            string valNew = newRow[j].ToString();

                            if (valOld != valNew)
                            {
                                isSame = false;
                                // This break only leaves the column loop; the check below stops
                                // the row loop as well.
                                break;
                            }
                        }
                        if (!isSame) break;
                    }
                }
                else
                {
                    isSame = false;
                }

                if (!isSame)
                {
                    var result = await MessageBoxManager
                       .GetMessageBoxStandard(ResourceUtil.GetString("MessageBox.Caption"),
                                              ResourceUtil.GetString("ParagraphEdit.Msg.Switch"),
                                              ButtonEnum.YesNo,
                                              MsBox.Avalonia.Enums.Icon.None)
                    .ShowAsync();

                    // On "No" the label keeps its old table and file name, and the dialog stays open.
                    if (result == ButtonResult.Yes)
                    {
                        _label.ExternalData = _viewModel.DataTable;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                // A label with no external data yet takes the table without any prompt.
                _label.ExternalData = _viewModel.DataTable;
            }

            // Reached on "Yes", on identical content and on first import, so the file name is
            // updated even when the table object is not replaced.
            _label.ExternalDataFileName = _viewModel.FilePath;

            // Only these two label series get the paragraph notifications and the automatic
            // binding of a cell.
            if (_label.IsTubeMarkingSeries || _label.IsUsbNetTF980Series)
            {
                if (_label.EditingParagraph != null)
                {
                    // The property change notifications and the external data callback let the
                    // paragraph pick up the new table before any cell is bound to one of its
                    // columns.
                    _label.EditingParagraph.OnPropertyChanged("ExternalData");
                    _label.EditingParagraph.OnExternalDataChanged();
                    _label.EditingParagraph.OnPropertyChanged("ExternalDataFileName");

                    var currentElments = _label.EditingParagraph.Elements;
                    // The binding needs at least one element, and the first element must be a
                    // terminal panel; otherwise nothing is bound.
                    if (currentElments.Count > 0)
                    {
                        if (currentElments[0] is TerminalPanelViewModel panel)
                        {
                            // This binds the first cell to the first column of the label's table.
                            panel.Cells[0].DataBindingExcel(_label.ExternalData.Columns[0].ColumnName);
                        }
                    }
                }
            }

            this.Close();
        }

        /// <summary>
        /// 导入Excel文件
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // The file dialog service is resolved from the application container on each click.
            _dialogService = App.ServiceProvider.GetRequiredService<IFileDialogService>();
            var files = await _dialogService.OpenFilesAsync("打开Excel文件", false, new FilePickerFileType[] {
                    new FilePickerFileType("文件") {
                        Patterns = new[] { "*.xls", "*.xlsx" },
                        MimeTypes = new[] { "*.xls", "*.xlsx" }
                    }
            });
            // Only a single file is requested, so only the first result is used; a cancelled
            // picker leaves the current file in place.
            var file = files.FirstOrDefault();
            if (file != null)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // FilePath is assigned before SelectedSheet, so the first entry of Sheets is
                    // read only after the path has changed.
                    _viewModel.FilePath = file.Path.LocalPath;
                    _viewModel.SelectedSheet = _viewModel.Sheets.FirstOrDefault();
                });
            }
        }

        /// <summary>
        /// 数据加载完成
        /// </summary>
        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Data rebuilds the columns; other property changes leave the grid
            // alone.
            if (e.PropertyName == "Data")
            {
                GenerateColumnsFromData();
            }
        }

        private void SheetsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel == null) return;
            // Forwards the sheet the user picked in the combo box to the view model; a selection
            // that is not a string is ignored.
            if (SheetsComboBox.SelectedItem is string selectedSheet)
            {
                _viewModel.SelectedSheet = selectedSheet;
            }
        }

        private void GenerateColumnsFromData()
        {
            if (ImportData == null) return;
            // Old columns are cleared before the empty-data check, so an empty result leaves a
            // grid with no columns.
            ImportData.Columns.Clear();

            if (_viewModel?.Data == null || _viewModel.Data.Count == 0)
                return;

            var firstRow = _viewModel.Data.FirstOrDefault();
            if (firstRow == null)
                return;

            // Columns come from the keys of the first row alone. A key that appears only in later
            // rows gets no column, and a row that lacks a key shows an empty cell.
            foreach (var key in firstRow.Keys)
            {
                // Binding "." hands the whole row dictionary to the converter, which then looks up
                // the column's key from ConverterParameter.
                ImportData.Columns.Add(new DataGridTextColumn
                {
                    Header = key,
                    Binding = new Binding(".")
                    {
                        Converter = DictionaryItemConverter.Instance,
                        ConverterParameter = key,
                    }
                });
            }
        }

        /// <summary>
        /// Turns a row dictionary and a column key into the text of one grid cell; one shared
        /// instance serves every column.
        /// </summary>
        private sealed class DictionaryItemConverter : IValueConverter
        {
            public static readonly DictionaryItemConverter Instance = new DictionaryItemConverter();

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (parameter is string key)
                {
                    if (value is IDictionary<string, object> dict)
                    {
                        if (dict.TryGetValue(key, out var val))
                        {
                            if (val != null && val != DBNull.Value)
                                return val;
                        }
                    }
                }
                // A missing key, a null or DBNull value, or a row that is not a dictionary each
                // show an empty string.
                return string.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Returning UnsetValue means edits in the grid are never written back into the row
                // dictionary.
                return AvaloniaProperty.UnsetValue;
            }
        }
    }
}
