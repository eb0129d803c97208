/*
 * Lets a user pick a spreadsheet file and one of its sheets, then loads that sheet's rows for
 * display. Setting FilePath, or calling Initialize, refills Sheets and clears any loaded data.
 * Changing SelectedSheet imports that sheet into DataTable and copies each row into a dictionary
 * in Data. ReadStart and ReadCompleted wrap each import so listeners can show progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using norlenex.Editor.Controls;
using norlenex.Util;

namespace Norlenex.ViewModels;

public class ExternalDataViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private string _filePath;
    private string _selectedSheet;
    private ObservableCollection<IDictionary<string, object>> _data;

    public ExternalDataViewModel()
    {
        Sheets = new ObservableCollection<string>();
    }

    /// <summary>
    /// Writes the field instead of the FilePath setter, so FilePath and FileName raise no change
    /// notifications here. If the requested sheet is absent, the first sheet is selected, or null
    /// when the file has no sheets.
    /// </summary>
    public void Initialize(string filePath, string sheetName)
    {
        _filePath = filePath;
        OnFileSelected(filePath);
        if (Sheets.Contains(sheetName))
        {
            SelectedSheet = sheetName;
        }
        else
        {
            SelectedSheet = Sheets.FirstOrDefault();
        }
    }

    public string FilePath
    {
        get => _filePath;
        set
        {
            _filePath = value;
            OnPropertyChanged(nameof(FilePath));
            OnPropertyChanged(nameof(FileName));
            // Runs on every assignment, even the same path, so sheets are re-read each time.
            OnFileSelected(FilePath);
        }
    }

    public string FileName
    {
        get
        {
            // FileName is empty for a blank path, or when FileInfo rejects the path, which is
            // logged.
            try
            {
                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    var fileInfo = new FileInfo(_filePath);
                    return fileInfo.Name;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }

            return string.Empty;
        }
    }

    public event EventHandler ReadStart; 

    public event EventHandler ReadCompleted;

    private void OnFileSelected(string filePath)
    {
        try
        {
            Sheets.Clear();
            Data = null;
            DataTable = null;
            // Clears the field rather than using the setter, so no import is triggered for a null
            // sheet. The notification fires only when a sheet was actually selected.
            if (_selectedSheet != null)
            {
                _selectedSheet = null;
                OnPropertyChanged(nameof(SelectedSheet));
            }

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                var sheets = ExcelUtil.GetSheets(filePath);
                if (sheets != null)
                {
                    sheets.ForEach(s => Sheets.Add(s));
                }
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    public ObservableCollection<string> Sheets { get; private set; }

    public string SelectedSheet
    {
        get => _selectedSheet;
        set
        {
            // Reassigning the current sheet does not re-import it.
            if (_selectedSheet != value)
            {
                _selectedSheet = value;
                OnPropertyChanged(nameof(SelectedSheet));
                OnSelectedSheetChanged(SelectedSheet);
            }
        }
    }

    public DataTable DataTable { get; private set; }

    public ObservableCollection<IDictionary<string, object>> Data
    {
        get => _data;
        set => SetProperty(ref _data, value);
    }

    private void OnReadStart()
    {
        ReadStart?.Invoke(this,new EventArgs()); 
    }

    private void OnReadCompleted()
    {
        ReadCompleted?.Invoke(this, new EventArgs()); 
    }

    private void OnSelectedSheetChanged(string sheet)
    {
        // An empty sheet clears Data but leaves DataTable unchanged and raises neither read event.
        if (string.IsNullOrEmpty(sheet))
        {
            Data = null;
            return;
        }

        OnReadStart();
        try
        {
            DataTable = null;
            const int maxRow = 5000;
            const int rowCountFirstRead = 100;
            // An unknown sheet name falls back to the first sheet.
            var index = Sheets.IndexOf(sheet);
            if (index < 0)
            {
                index = 0;
            }

            try
            {
                // A failed import is logged and tried once more. A second failure reaches the
                // outer catch, which shows the message on the UI thread and logs it, leaving
                // DataTable null.
                DataTable = ExcelUtil.Import(FilePath, index, rowCountFirstRead, maxRow);
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                DataTable = ExcelUtil.Import(FilePath, index, rowCountFirstRead, maxRow);
            }
        }
        catch (Exception e)
        {
            UIAction.Run(async () =>
            {
                await CustomMessageBox.Show(e.Message, null);
            });
            Log.Error($"Error:{e}");
        }

        if (DataTable != null)
        {
            // Each row becomes a dictionary keyed by column name. For example, columns "Id" and
            // "Name" yield {"Id": row["Id"], "Name": row["Name"]}.
            var data = new ObservableCollection<IDictionary<string, object>>();
            foreach (DataRow row in DataTable.Rows)
            {
                var r = new Dictionary<string, object>();
                foreach (DataColumn column in DataTable.Columns)
                {
                    r[column.ColumnName] = row[column];
                }

                data.Add(r);
            }

            Data = data;
        }
        else
        {
            Data = null;
        }

        // Raised on failure too, so every ReadStart is matched by a ReadCompleted.
        OnReadCompleted();
    }
}
