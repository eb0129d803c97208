// Stand-in for MsBox.Avalonia's enums (the MsBox.Avalonia package is not served): the button
// sets, results and icons that 010_NorlenexEditor names.
namespace MsBox.Avalonia.Enums
{
    public enum ButtonEnum
    {
        Ok,
        YesNo,
        OkCancel,
        OkAbort,
        YesNoCancel
    }

    public enum ButtonResult
    {
        Ok,
        Yes,
        No,
        Abort,
        Cancel,
        None
    }

    public enum Icon
    {
        None,
        Info
    }
}

