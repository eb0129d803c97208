/*
 * Combines USB-connected printers with printers reached through the driver manager behind one
 * IPrinterManager. Insert and remove events come only from the USB manager and are passed on with
 * their original sender. GetPrinters lists USB printers first, then driver printers, and printer
 * series are looked up through the driver manager only.
 */
using norlenex.Print;
using norlenex.Print.Series;
using norlenex.Util;
using System;
using System.Collections.Generic;

namespace norlenex.Editor.ViewModels;


public class MixPrintersManager : IPrinterManager
{
	private PrinterManager _usbPrinterManager;
    private PrinterDriverManager _printerDriverManager;

    public MixPrintersManager()
    {
        _usbPrinterManager = new PrinterManager();
        _printerDriverManager = new PrinterDriverManager();
        // Subscribing in the constructor ties the forwarding to this instance for as long as the
        // USB manager exists.
        _usbPrinterManager.PrinterInserted += _usbPrinterManager_PrinterInserted;
        _usbPrinterManager.PrinterRemoved += _usbPrinterManager_PrinterRemoved;
    }

    private void _usbPrinterManager_PrinterRemoved(object sender, IPrinter printer)
    {
        PrinterRemoved?.Invoke(sender, printer);
    }

    private void _usbPrinterManager_PrinterInserted(object sender, IPrinter printer)
    {
        PrinterInserted?.Invoke(sender, printer);
    }

    public event PrinterInsertedEventHandler? PrinterInserted;

    public event PrinterRemovedEventHandler? PrinterRemoved;

    public PrinterManager UsbPrinterManager { get { return _usbPrinterManager; } }

    /// <summary>
    /// Both managers are queried before anything is added, so an exception from either is logged
    /// and results in an empty list. A null result from one manager is skipped.
    /// </summary>
    public List<IPrinter> GetPrinters()
    {
        List<IPrinter> printers = new List<IPrinter>();
        try
        {
            var usbPrinters = _usbPrinterManager.GetPrinters();
            var driverPrinters = _printerDriverManager.GetPrinters();
            if (usbPrinters != null)
                printers.AddRange(usbPrinters);
            if (driverPrinters != null)
                printers.AddRange(driverPrinters);
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
        return printers;
    }

    /// <summary>
    /// USB printers are not consulted here, so a series is found only for a name the driver manager
    /// knows.
    /// </summary>
    public PrinterSeries? GetPrinterSeries(PrinterSeriesType printerSeriesType, string printerName)
    {
        return _printerDriverManager.GetPrinterSeries(printerSeriesType, printerName);
    }
}
