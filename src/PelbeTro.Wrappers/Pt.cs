namespace PelbeTro.Wrappers {

    /// <summary>
    /// A pixel position: i along the width, j along the height.
    /// </summary>
    public struct Pt {
        public int i;
        public int j;
    }
}
