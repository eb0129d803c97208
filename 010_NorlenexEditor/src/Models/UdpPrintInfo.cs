/*
 * Bindable state for one network printer: address, name, connection state, and two flags derived
 * from that state. Every setter except PrinterVersionNumber's raises PropertyChanged, so bound
 * views follow each change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Print;

namespace norlenex.Editor.Models;

public class UdpPrintInfo : ObservableObject
{
    private string _ipAddress = string.Empty;
    public string IpAddress
    {
        get => _ipAddress;
        set { _ipAddress = value; OnPropertyChanged(); }
    }

    private string _printerName = string.Empty;
    public string PrinterName
    {
        get => _printerName;
        set { _printerName = value; OnPropertyChanged(); }
    }

    private norlenex.Print.PrinterState netPrinterState;
    public PrinterState NetPrinterState
    {
        get => netPrinterState;
        set
        {
            // Assigning the current state again does nothing, so the flags are neither recomputed
            // nor re-notified.
            if (netPrinterState != value)
            {
                netPrinterState = value;
                OnPropertyChanged();
                // Connected sets IsEnableConnected true and IsEnableOff false, and Disconnect sets
                // the reverse. Any other state leaves both flags as they were but still notifies
                // them.
                if (NetPrinterState == PrinterState.Connected)
                {
                    // The Connected branch writes the fields directly; the two notifications after
                    // the branches are what update bindings.
                    isEnableConnected = true;
                    isEnableOff = false;
                }
                else if (NetPrinterState == PrinterState.Disconnect)
                {
                    isEnableConnected = false;
                    IsEnableOff = true;
                }
                OnPropertyChanged(nameof(IsEnableConnected));
                OnPropertyChanged(nameof(IsEnableOff));
            }
        }
    }

    private string printerStateName;

    public string PrinterStateName
    {
        get => printerStateName;
        set
        {
            printerStateName = value;
            OnPropertyChanged();
        }
    }



    private bool isEnableConnected;

    public bool IsEnableConnected
    {
        get => isEnableConnected;
        set
        {
            isEnableConnected = value;
            OnPropertyChanged();
        }
    }

    private bool isEnableOff;

    public bool IsEnableOff
    {
        get => isEnableOff;
        set
        {
            isEnableOff = value;
            OnPropertyChanged();
        }
    }
    public string PrinterVersionNumber { get; set; }


}
