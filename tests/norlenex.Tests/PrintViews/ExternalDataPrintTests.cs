using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Norlenex.BarCodes;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Templates;
using Norlenex.ViewModels;
using norlenex.Editor;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using norlenex.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using ZXing;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class ExternalDataPrintTests
    {
        private static string Save(IWorkbook workbook, string extension, params string[] rows)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            var sheet = workbook.CreateSheet("Codes");
            for (int i = 0; i < rows.Length; i++)
            {
                var row = sheet.CreateRow(i);
                var cells = rows[i].Split(',');
                for (int j = 0; j < cells.Length; j++) row.CreateCell(j).SetCellValue(cells[j]);
            }
            using (var stream = File.Create(file)) workbook.Write(stream, false);
            return file;
        }

        /// <summary>
        /// A workbook of three rows (.xlsx or .xls) imported in the label's external data dialog
        /// (its sheet read through ExcelUtil, listed with its rows) gives a label bound to its
        /// column one page per row, each showing its row's value; printing the pages sends three
        /// labels, whose codes read the three values. "Current page" prints only the page shown.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void ImportedRows_AreOneLabelEach_InPreviewAndPrint(string extension)
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            string file = Save(extension == ".xls" ? new HSSFWorkbook() : new XSSFWorkbook(), extension, "Code", "A-1", "B-2", "C-3");

            var info = new LabelInfo { Width = 40, Height = 30 };
            info.Elements.Add(new BarCodeElement { System = BarCodeSystem.Code_128, Left = 5, Top = 5, Width = 32, Height = 18, DataBinding = new ExternalDataBinding { ColumnName = "Code" } });
            var label = new LabelViewModel(info);
            var owner = new Window();
            var dialog = new ExternalDataDialog(owner, label);
            dialog.Show();
            // The file the picker gives, and its first sheet, as the dialog takes them.
            var data = (ExternalDataViewModel)dialog.DataContext;
            data.FilePath = file;
            data.SelectedSheet = data.Sheets.First();
            var grid = dialog.FindControl<DataGrid>("ImportData");
            Assert.Equal(new[] { "Code" }, grid.Columns.Select(c => c.Header));
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(3, grid.GetVisualDescendants().OfType<DataGridRow>().Count());
            Assert.True(dialog.FindControl<ComboBox>("SheetsComboBox").Bounds.Height > 0);
            dialog.FindControl<Button>("OkButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            File.Delete(file);

            Assert.Equal(3, label.ExternalData.Rows.Count);
            Assert.Equal(3, label.PageCount);
            var code = Assert.IsType<BarCodeViewModel>(label.Elements.Single());
            var shown = Enumerable.Range(1, 3).Select(page => { label.PageNumber = page; return code.Text; });
            Assert.Equal(new[] { "A-1", "B-2", "C-3" }, shown);

            var print = new PrintLabelViewModel(label);
            Assert.Equal((1, 3), (print.PrintStartPageNumber, print.PrintEndPageNumber));
            Assert.Equal(PrintTaskState.Completed, session.Print(print).State);
            var pages = session.EscPages();
            Assert.Equal(new[] { 1, 2, 3 }, pages.Select(p => p.Number));
            Assert.Equal(new[] { "A-1", "B-2", "C-3" }, pages.Select(p => PrintSession.Read(p.Dots, BarcodeFormat.CODE_128)));

            print.PageNumber = 2;
            print.PrintCurrentPage = true;
            var item = print.GetPrintItem();
            Assert.Equal((2, 2), (item.StartPageNumber, item.EndPageNumber));
        }
    

        /// <summary>
        /// A file that is not a spreadsheet lists no sheet and imports nothing (ExcelUtil logs
        /// the fault; the code shows no message for it); a sheet whose columns repeat a name does
        /// not import, and its fault is the language's message; picked after a good sheet, it
        /// leaves nothing of that sheet to import.
        /// </summary>
        [AvaloniaFact]
        public void NotASpreadsheet_ImportsNothing_ARepeatedColumnsFaultIsTheLanguagesMessage()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            var label = new LabelViewModel(new LabelInfo { Width = 40, Height = 30 });
            var dialog = new ExternalDataDialog(new Window(), label);
            dialog.Show();
            var data = (ExternalDataViewModel)dialog.DataContext;
            string text = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            File.WriteAllText(text, "plain text");
            data.FilePath = text;
            File.Delete(text);
            Assert.Empty(data.Sheets);
            dialog.FindControl<Button>("OkButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Null(label.ExternalData);

            // The dialog shows the import's fault in a message box (the program's main window
            // owns it; the tests have none).
            string repeated = Save(new XSSFWorkbook(), ".xlsx", "Code,Code", "A-1,B-2");
            var fault = Assert.ThrowsAny<Exception>(() => ExcelUtil.Import(repeated, 0, 100, 5000));
            File.Delete(repeated);
            Assert.Equal(ResourceUtil.GetString("ExcelError.SameNameColumn"), fault.Message);
            Assert.NotEmpty(fault.Message);

            // Such a sheet picked after a good one of the same workbook imports nothing either.
            var book = new XSSFWorkbook();
            string two = Save(book, ".xlsx", "Code", "A-1");
            var bad = book.CreateSheet("Repeated");
            bad.CreateRow(0).CreateCell(0).SetCellValue("Code");
            bad.GetRow(0).CreateCell(1).SetCellValue("Code");
            bad.CreateRow(1).CreateCell(0).SetCellValue("B-2");
            using (var stream = File.Create(two)) book.Write(stream, false);
            data.FilePath = two;
            data.SelectedSheet = "Codes";
            Assert.NotNull(data.DataTable);
            // Its fault's message box goes over the main window, here the dialog.
            var field = typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!;
            var before = field.GetValue(Application.Current);
            using var lifetime = new ClassicDesktopStyleApplicationLifetime { MainWindow = dialog };
            field.SetValue(Application.Current, lifetime);
            try
            {
                data.SelectedSheet = "Repeated";
                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                field.SetValue(Application.Current, before);
            }
            File.Delete(two);
            Assert.Null(data.DataTable);
            dialog.FindControl<Button>("OkButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Null(label.ExternalData);
            dialog.Close();
        }
    }
}
