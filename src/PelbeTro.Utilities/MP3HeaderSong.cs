namespace PelbeTro.Utilities {
    /// <summary>
    /// Tag details for one MP3 file. Year is kept as text, unlike the int Year in CddbRecord, so it
    /// must be parsed before comparing the two.
    /// </summary>
    public class MP3HeaderSong {
        
        // Track number
        public int Track = 0;
        
        // Artist Name
        public string Artist;
        
        // Album Title
        public string Title;
        
        // Album
        public string Album;
        
        // Comment
        public string Comment;
        
        // Year
        public string Year;
        
        // Genre
        public string Genre;
        
        // Length
        public int Length = 0;
    }
}
