namespace MIVEFEN
{
    /// <summary>
    /// Stereo layout of the video; cast to int it is the format hint handed to the native decoder.
    /// </summary>
    public enum VideoStereoFormat
    {
        Mono       = 0,
        SideBySide = 1,
        OverUnder  = 2
    }
}
