namespace Codes.TwoDimensionalCodes
{
    public enum TwoDimensionalCodeSystem
    {
        /// <summary>
        /// Values are passed directly as the encoder's barcode format.
        /// </summary>
        DATA_MATRIX = 32,
        PDF_417 = 1024,
        QR_CODE = 2048,
        HanXin = 3072,
        // The value the factories compare with to leave out the error-correction hint.
        CODE_128 = 1,
    }
}
