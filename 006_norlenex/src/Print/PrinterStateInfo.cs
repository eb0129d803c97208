/*
 * Holds printer status flags, such as lid, paper, heat, print head, busy, finish and RFID errors;
 * each flag defaults to false.
 */
namespace Print;

public class PrinterStateInfo
{
    public bool IsLidOpened { get; set; }
    public bool IsOutOfPaper { get; set; }
    public bool IsOverHeat { get; set; }
    public bool IsPrintHeaderError { get; set; }
    public bool IsBusy { get; set; }
    public bool IsPrintFinished { get; set; }
    public bool IsCarveFinished { get; set; }
    public bool RibbonRFIDError { get; set; }
    public bool PapperRFIDError { get; set; }
}
