// Replacement for the outside Neodynamic.WPF (Barcode Professional for WPF) enumerations: only the types and
// names the barcode plug-in uses. Where the plug-in writes one value under two spellings (Code39/CODE39,
// Inch/Inches/In, None/NoBearerBars...), both names are kept as aliases of one value.
namespace Neodynamic.WPF
{
    /// <summary>Barcode symbologies. Code11 and CodeBlockF have no ZXing writer: their codes report invalid.</summary>
    public enum Symbology
    {
        Code11,
        Code39,
        CODE39 = Code39,
        Code93,
        Code128,
        Code128B,
        CodeBlockF,
        DataMatrix,
        Ean8,
        EAN8 = Ean8,
        Ean13,
        Interleaved2of5,
        Isbn,
        ISBN = Isbn,
        PDF417,
        QRCode,
        UPCA,
        UPCE
    }

    /// <summary>Unit of BarWidth, BarHeight, GuardBarHeight, BearerBarWidth and QuietZone.</summary>
    public enum BarcodeUnit
    {
        Inch,
        Inches = Inch,
        In = Inch,
        Cm,
        Mm,
        Pixel
    }

    /// <summary>Bearer bars around linear codes: rules above and below the bars, or a frame.</summary>
    public enum BearerBarStyle
    {
        None,
        NoBearerBars = None,
        HorizontalRules,
        Frame
    }

    /// <summary>Code 128 character set; DefaultSet lets the encoder switch sets as it needs.</summary>
    public enum Code128
    {
        DefaultSet,
        A,
        B,
        C
    }

    /// <summary>EAN/UPC supplement (add-on) kind.</summary>
    public enum Supplement
    {
        NoSupplement,
        WithOutSupplement = NoSupplement,
        Digits2,
        Digits5
    }

    /// <summary>UPC-E number system.</summary>
    public enum UpcE
    {
        UPCE0,
        UPCE1
    }

    /// <summary>QR Code data mode; AUTO and Byte leave the mode to the encoder.</summary>
    public enum QRCodeEncoding
    {
        AUTO,
        Byte,
        Numeric,
        AlphaNumeric,
        Kanji
    }

    /// <summary>QR Code version (symbol size); the number is the version.</summary>
    public enum QRCodeVersion
    {
        Auto, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13, V14, V15, V16, V17, V18, V19, V20,
        V21, V22, V23, V24, V25, V26, V27, V28, V29, V30, V31, V32, V33, V34, V35, V36, V37, V38, V39, V40
    }

    /// <summary>QR Code error correction level.</summary>
    public enum QRCodeErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }

    /// <summary>Data Matrix start encodation; the order after Auto is ZXing's Encodation numbering plus one.</summary>
    public enum DataMatrixEncoding
    {
        Auto,
        ASCII,
        C40,
        Text,
        X12,
        EDIFACT,
        Base256
    }

    /// <summary>Data Matrix symbol size, named Format{rows}x{columns}.</summary>
    public enum DataMatrixFormat
    {
        Auto,
        Format10x10, Format12x12, Format14x14, Format16x16, Format18x18, Format20x20, Format22x22, Format24x24,
        Format26x26, Format32x32, Format36x36, Format40x40, Format44x44, Format48x48, Format52x52, Format64x64,
        Format72x72, Format80x80, Format88x88, Format96x96, Format104x104, Format120x120, Format132x132, Format144x144,
        Format8x18, Format8x32, Format12x26, Format12x36, Format16x36, Format16x48
    }
}
