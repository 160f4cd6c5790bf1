namespace EltaTo.Media.Video
{
    /// <summary>
    /// Values from 101 up are product or checksum codes, below that disc hash kinds.
    /// </summary>
    public enum DiscIDKind : int
    {
        Unknown = 0,
        MicrosoftID = 1,
        FusionIDv1 = 2,
        FusionIDv2 = 3,
        FusionIDv3 = 4,
        FusionIDv3ISO = 5,
        UPC = 101,
        EAN = 102,
        CRC32 = 103,
        ASIN = 104 //Amazon Standard Identification Number is 10-char: 9 char alphanum + 1 check digit
    }
}
