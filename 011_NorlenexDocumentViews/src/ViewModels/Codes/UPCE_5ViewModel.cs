/*
 * View model for a UPC-E code with a five-digit supplement. The text is valid only when it is all
 * digits and exactly 13 characters long, and its first 8 digits pass UPCE validation; the last 5
 * only need to be digits.
 */
using Norlenex.Document.Views.Elements.Codes;
using Norlenex.Document.Views.Models.BarCodes;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.ViewModels.Codes;

public class UPCE_5ViewModel : BarCodeWithSupplementViewModel
{
    public override BarCodeSystem CodeSystem => BarCodeSystem.UPC_E_5;

    protected override BarCodeSystem MainCodeSystem => BarCodeSystem.UPC_E;

    public override int MainTextLength => 8;

    public override string DefaultText => "0123456512345";

    public override bool IsValid
    {
        get
        {
            if (!IsDigitString(Parent?.Text))
                return false;

            if (Parent.Text.Length != MainTextLength + 5)
                return false;

            return new UPCE(Parent.Text.Substring(0, MainTextLength)).IsValid();
        }
    }
}
