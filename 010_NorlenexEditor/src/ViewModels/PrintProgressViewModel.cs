/*
 * Drives a print progress dialog for one print task. It listens to the task's state, progress and
 * printer-status events, and to the status event of a USB printer chosen in the label view model,
 * and turns them into bindable properties. Printer errors are copied onto the task, and
 * Description shows the error text first, otherwise the text for the task state; both are looked
 * up as application resources. The commands pass cancel, pause and continue on to the label view
 * model and the task's printer.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Print;
using norlenex.Util;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace norlenex.Editor.ViewModels
{
    public class PrintProgressViewModel : ObservableObject
    {
        private PrintLabelViewModel _printLabelViewModel;

        /// <summary>
        /// Combined with the task state in IsPaused; false keeps the continue button hidden
        /// whatever the state. Setting it raises no change, so set it before IsPaused is read.
        /// </summary>
        public bool IsShowContinuePrintButton { get; set; } = true;

        public PrintProgressViewModel(PrintTask printTask,
            PrintLabelViewModel printLabelViewModel)
        {
            this.PrintTask = printTask;
            this._printLabelViewModel = printLabelViewModel;

            // Only a USB printer is listened to directly; its status events arrive beside the
            // task's own OnPrinterStatusChanged.
            if (printLabelViewModel.SelectedPrinter is USBPrinter ump)
            {
                ump.OnPrintStatusChangedEvent += USBPrinter_OnPrintStatusChangedEvent;
            }

            printTask.StateChanged += PrintTask_StateChanged;
            printTask.ProgressChanged += PrintTask_ProgressChanged;
            printTask.OnPrinterStatusChanged += PrintTask_OnPrinterStatusChanged;
        }

        /// <summary>
        /// Stores the reported error on the task so Description picks it up. A null error clears it
        /// but raises no Description change here, so the old text stays until another event
        /// refreshes it.
        /// </summary>
        private void USBPrinter_OnPrintStatusChangedEvent(PrinterError? newPrinterError)
        {
            if (this.PrintTask != null)
            {
                this.PrintTask.PrinterError = newPrinterError;
            }
            if (newPrinterError != null)
            {
                this.OnPropertyChanged("Description");
            }
        }
        public void OnPrinterDeviceListenStop()
        {
            if (this.PrintTask.SelectedPrinter is USBPrinter ump)
            {
                ump.OnPrinterDeviceListenStop(false);
            }
        }

        private void PrintTask_OnPrinterStatusChanged(PrinterError? printerError)
        {
            if (printerError != null)
            {
                this.OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Description and IsPaused read PrintTask.State directly, so they can be raised before the
        /// local State copy is updated.
        /// </summary>
        private void PrintTask_StateChanged(PrintTask sender, PrintTaskState newState)
        {
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(IsPaused));
            State = newState;
        }

        private void PrintTask_ProgressChanged(PrintTask sender, int printedPageCount)
        {
            this.printedPageCount = printedPageCount;
            OnPropertyChanged(nameof(PrintedPageCount));
        }

        private PrintTaskState _state;

        public PrintTaskState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        private int printedPageCount;

        public PrintTask PrintTask { get; private set; }

        /// <summary>
        /// Read from the task on each get; nothing in this class raises a change for it.
        /// </summary>
        public int TotalPrintPageCount
        {
            get => PrintTask.GetTotalPrintCount();
        }

        public int PrintedPageCount
        {
            get => printedPageCount;
            set
            {
                printedPageCount = value;
                OnPropertyChanged(nameof(PrintedPageCount));
            }
        }

        /// <summary>
        /// An error other than None wins over the state. With no error, the listed states map to a
        /// resource keyed by the state's ToStringExt text; any other state, such as NoPaper or
        /// NoRibbon, gives an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                if (PrintTask.PrinterError is PrinterError errorCode && errorCode != PrinterError.None)
                {
                    return GetStringFromResource(errorCode.ToStringExt());
                }

                switch (PrintTask.State)
                {
                    case PrintTaskState.Completed:
                    case PrintTaskState.Created:
                    case PrintTaskState.Starting:
                    case PrintTaskState.Running:
                    case PrintTaskState.Cancelled:
                    case PrintTaskState.Writing:
                    case PrintTaskState.WaitingPageOver:
                    case PrintTaskState.Paused:
                        return GetStringFromResource(PrintTask.State.ToStringExt());
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there is no running application or no resource with that
        /// key, so a missing translation shows as blank text.
        /// </summary>
        private static string GetStringFromResource(string key)
        {
            Avalonia.Application app = Avalonia.Application.Current;
            if (app != null && app.TryFindResource(key, out var value) == true)
            {
                return value.ToString();
            }
            return "";
        }

        /// <summary>
        /// Each read builds a new RelayCommand with no CanExecute check, so the command is always
        /// enabled.
        /// </summary>
        public ICommand CancelPrintCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(CancelPrint);

        /// <summary>
        /// The task is already Cancelled when the label view model's cancel runs.
        /// </summary>
        private void CancelPrint()
        {
            PrintTask.State = norlenex.Print.PrintTaskState.Cancelled;
            _printLabelViewModel.CancelPrint();
        }

        public ICommand ContinuePrintCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ContinuePrint);

        public ICommand PausePrintCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(Pause);

        private void Pause()
        {
            PrintTask.SelectedPrinter.Pause();
        }

        /// <summary>
        /// Picks up a printer newly chosen in the label view model, clears the stored error so
        /// Description falls back to state text, then asks the printer to continue this task.
        /// </summary>
        private void ContinuePrint()
        {
            if (_printLabelViewModel.SelectedPrinter != null)
            {
                PrintTask.SelectedPrinter = _printLabelViewModel.SelectedPrinter;
            }

            PrintTask.PrinterError = null;
            PrintTask.SelectedPrinter.ContinueTask(PrintTask);
        }

        /// <summary>
        /// These are the states in which the continue button may show. A task that is printing
        /// is not continued: ContinueTask queues a task that is not paused again, which printed
        /// it a second time beside the running one.
        /// </summary>
        private static List<PrintTaskState> _taskPausedStates = new List<PrintTaskState>()
        {
            PrintTaskState.Paused,
            PrintTaskState.NoPaper,
            PrintTaskState.NoRibbon
        };

        /// <summary>
        /// True only when the task is in one of the three listed states and the continue button is
        /// allowed; e.g. NoPaper with the flag set gives true, Running gives false.
        /// </summary>
        public bool IsPaused
        {
            get => _taskPausedStates.Contains(PrintTask.State) && IsShowContinuePrintButton;
        }
    }
}
