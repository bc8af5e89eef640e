namespace PelbeTro.Utilities.Shell 
{
    public enum SystemImageListSize
    {
        largeIcons = 0x0, // The size is normally 32 x 32 pixels but can be changed
        smallIcons = 0x1, // The size is normally 16 x 16 pixels.
        /// <summary>
        /// Implicit value 0x2, one after smallIcons; moving members changes it.
        /// </summary>
        extraLargeIcons,
    }
}
