using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Norlenex.BarCodes;
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Documents.Elements.Codes;
using Norlenex.Templates;
using Norlenex.ViewModels;
using norlenex.Editor;
using norlenex.Editor.ViewModels;
using norlenex.Print;
using NPOI.XSSF.UserModel;
using Xunit;
using ZXing;

namespace norlenex.Tests.PrintViews
{
    [Collection("USB stand-in")]
    public class ExternalDataPrintTests
    {
        /// <summary>
        /// A workbook of three rows imported in the label's external data dialog (its sheet read
        /// through ExcelUtil) gives a label bound to its column one page per row, each showing its
        /// row's value; printing the pages sends three labels, whose codes read the three values.
        /// "Current page" prints only the page shown.
        /// </summary>
        [AvaloniaFact]
        public void ImportedRows_AreOneLabelEach_InPreviewAndPrint()
        {
            using var session = new PrintSession("0483", "5720", "PT-66DC");
            string file = Path.Combine(Path.GetDirectoryName(session.Record), Path.GetRandomFileName() + ".xlsx");
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Codes");
            string[] rows = { "Code", "A-1", "B-2", "C-3" };
            for (int i = 0; i < rows.Length; i++) sheet.CreateRow(i).CreateCell(0).SetCellValue(rows[i]);
            using (var stream = File.Create(file)) workbook.Write(stream, false);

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
            Assert.Equal(new[] { "Code" }, dialog.FindControl<DataGrid>("ImportData").Columns.Select(c => c.Header));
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
    }
}
