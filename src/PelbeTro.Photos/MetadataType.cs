namespace PelbeTro.Photos
{
    /// <summary>
    /// Metadata ExposureProgram values
    /// </summary>
    public enum  ExposureMode
        
    {
        /// <summary>Manual</summary>
        Manual,
        ///<summary>Normal program</summary>
        NormalProgram,
        ///<summary> Aperture priority</summary>
        AperturePriority,
        ///<summary>Shutter priority</summary>
        ShutterPriority,
        ///<summary>Low speed mode</summary>
        LowSpeedMode,
        ///<summary>High speed mode</summary>
        HighSpeedMode,
        ///<summary>Portrait mode</summary>
        PortraitMode,
        ///<summary>Landscape mode</summary>
         LandscapeMode,
        ///<summary>Unknown</summary>
        Unknown
    }

    /// <summary>
    /// Metadata WhiteBalance values
    /// </summary>
    public enum WhiteBalanceMode
        
    {
    ///<summary>Daylight</summary>
        Daylight,
        ///<summary>Fluorescent</summary>
        Fluorescent,
        ///<summary>Tungsten</summary>
        Tungsten,
        ///<summary>Flash</summary>
        Flash,
        ///<summary>StandardLightA</summary>
       StandardLightA,
        ///<summary>StandardLightB</summary>
        StandardLightB,
        ///<summary>StandardLightC</summary>
        StandardLightC,
        ///<summary>First type of VLight</summary>
        D55,
        ///<summary>Second type of VLight</summary>
        D65,
        ///<summary>Third type of VLight</summary>
        D75,
        ///<summary>One other yet</summary>
        Other,
        /// <summary>Unknown</summary>
        Unknown
    }

    /// <summary>
    /// Metadata Flash values
    /// </summary>
    public enum FlashMode
        
    {
        ///<summary>Flash fired</summary>
        FlashFired,
        ///<summary>Flash did not fire</summary>
        FlashDidNotFire
}

    /// <summary>
    /// Metadata ColorRepresentation values
    /// </summary>
    public enum ColorRepresentation
        
    {
    ///<summary>Red Green Blue color representation</summary>
        sRGB,
        ///<summary>Uncalibrated</summary>
        Uncalibrated
}
}
