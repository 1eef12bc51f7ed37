namespace MIVEFEN
{
    /// <summary>
    /// Returned as an int by the native Decoder_getDecodingState, so the values are fixed.
    /// </summary>
    public enum DecodingState
    {
        kDecoding = 0,
        kNoFrame  = 1
    }
}
