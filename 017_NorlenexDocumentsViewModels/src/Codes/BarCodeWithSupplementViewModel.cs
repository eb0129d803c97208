/*
 * Splits the parent's text at MainTextLength into a main code and a trailing supplement, for
 * symbologies that carry an add-on code.
 */
using System.Linq.Expressions;
using Norlenex.CodeEngine.Design;

namespace Norlenex.Documents.ViewModels.Codes
{
    /// <summary>
    /// 带有辅助条码的条码抽象类
    /// </summary>
    public abstract class BarCodeWithSupplementViewModel : BarCodeDetailViewModel
    {
        /// <summary>
        /// Raises MainText and Supplement after the base call, since both are derived from the
        /// current text.
        /// </summary>
        public override void OnTextChanged()
        {
            base.OnTextChanged();
            OnPropertyChanged(()=>MainText);
            OnPropertyChanged(()=>Supplement);
        }

        public abstract int MainTextLength { get; }
        /// <summary>
        /// Returns empty whenever IsValid is false, which also keeps Substring from running on text
        /// shorter than MainTextLength. For example, with a length of 13, "123456780000412" gives
        /// "1234567800004" here and "12" as Supplement.
        /// </summary>
        public virtual string MainText
        {
            get
            {
                if (!IsValid)
                {
                    return string.Empty;
                }
                return Parent.Text.Substring(0, MainTextLength);
            }
        }
        public virtual string Supplement
        {
            get
            {
                if (!IsValid)
                {
                    return string.Empty;
                }
                return Parent.Text.Substring(MainTextLength,Parent.Text.Length-MainTextLength);
            }
        }

    }
}
