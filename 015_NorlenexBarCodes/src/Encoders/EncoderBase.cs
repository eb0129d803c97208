/*
 * Abstract base for barcode encoders: subclasses turn Text into a bool array through Encode and
 * report through IsValid whether the text can be encoded.
 */
namespace Norlenex.BarCodes.Encoders
{
    using System;
    using System.Runtime.CompilerServices;

    public abstract class EncoderBase
    {
        protected EncoderBase()
        {
        }

        public abstract bool[] Encode();
        /// <summary>
        /// The length is the size of the encoded array, and it is 0 when Encode returns null or
        /// throws.
        /// </summary>
        public virtual double GetLength()
        {
            try
            {
                bool[] flagArray = this.Encode();
                if (flagArray != null)
                {
                    return flagArray.Length;
                }
            }
            catch (Exception)
            {
            }
            return 0.0;
        }

        public abstract bool IsValid();

        public string Text { get; set; }
    }
}
