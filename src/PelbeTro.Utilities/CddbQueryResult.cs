namespace PelbeTro.Utilities {
    /// <summary>
    /// One short match from a query. DiscID starts at zero, because new uint() yields zero.
    /// </summary>
    public class CddbQueryResult {
        
        // Category of the result
        public string Category;
        
        // DiscID of result
        public uint DiscID = new uint();
        
        // Artist of the Title
        public string Artist;
        
        // Title results
        public string Title;
    }
}
