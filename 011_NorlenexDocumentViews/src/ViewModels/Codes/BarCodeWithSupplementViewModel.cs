/*
 * Base for bar codes whose text is a fixed-length main part followed by an optional supplement.
 * The text is split at MainTextLength into MainText and Supplement. Only the main part is drawn,
 * using MainCodeSystem.
 */
using Avalonia.Media;
using Norlenex.Document.Views.Models.BarCodes;
using System;

namespace Norlenex.Document.Views.ViewModels.Codes
{
    /// <summary>
    /// 需要补码条码的父类
    /// </summary>
    public abstract class BarCodeWithSupplementViewModel:DefaultBarCodeDetailViewModel
    {
        /// <summary>
        /// 主体数据的位长度
        /// </summary>
        public abstract int MainTextLength { get; }
        protected abstract Norlenex.BarCodes.BarCodeSystem MainCodeSystem { get; }

        public override void OnTextChanged()
        {
            base.OnTextChanged();
            OnPropertyChanged(nameof(MainText));
            OnPropertyChanged(nameof(Supplement));
        }

        public override Avalonia.Media.Geometry? GetGeometry()
        {
            string text = Parent?.Text;
            if (string.IsNullOrEmpty(text) || text.Length < MainTextLength)
            {
                return null;
            }
            // Example: with MainTextLength 13 and text "123456789012312", the first 13 characters
            // are drawn and "12" is left for Supplement. Text shorter than 13 characters yields no
            // geometry.
            string mainText = text.Substring(0, MainTextLength);
            BarCode barCode = new BarCode() { System= MainCodeSystem, Text=mainText};
            return BarCodeFactory.GetPathGeometry(barCode, 500, 100);
        }

        public virtual string MainText
        {
            get
            {
                string text = Parent?.Text;
                if (String.IsNullOrEmpty(text) || text.Length < MainTextLength)
                {
                    return String.Empty;
                }
                return text.Substring(0, MainTextLength);
            }
        }

        public virtual string? Supplement
        {
            get
            {
                string text = Parent?.Text;
                // Uses <= so that text of exactly the main length gives an empty supplement
                // instead of a Substring call at the end.
                if (String.IsNullOrEmpty(text) || text.Length <= MainTextLength)
                {
                    return String.Empty;
                }
                return text.Substring(MainTextLength);
            }
        }

        protected bool IsDigitString(string text)
        {
            // Unlike the input filters, empty text returns false here.
            if(String.IsNullOrEmpty(text)) return false;
            foreach(var c in text)
            {
                if(c<'0'||c>'9') return false;
            }
            return true;
        }
    }
}
