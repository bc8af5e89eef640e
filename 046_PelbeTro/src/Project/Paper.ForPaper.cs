namespace PelbeTro.Project
{
    /// <summary>
    /// Paper copy used by the paper plug-ins (009 EditPaper): a new paper is based on a copy of the
    /// chosen one, so cancelling leaves the chosen paper untouched.
    /// </summary>
    public static class PaperExtensionsForPaper
    {
        /// <summary>
        /// Copy of the paper with copies of its zones, so edits to the copy do not reach the paper.
        /// </summary>
        public static Paper Clone(this Paper paper)
        {
            Paper result = new Paper();
            result.Id = paper.Id;
            result.Title = paper.Title;
            result.Reference = paper.Reference;
            result.RefSoft = paper.RefSoft;
            result.Editor = paper.Editor;
            result.Category = paper.Category;
            result.Unit = paper.Unit;
            result.Size = paper.Size;
            result.Orientation = paper.Orientation;
            result.RectoVerso = paper.RectoVerso;
            foreach (Zone zone in paper.Zones)
                result.Zones.Add(zone.Clone());
            return result;
        }
    }
}
