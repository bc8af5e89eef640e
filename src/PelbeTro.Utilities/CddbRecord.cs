namespace PelbeTro.Utilities {
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Holds one disc's lookup record. The list fields start out null, not empty, so a reader must
    /// check for null before using them. The numeric fields default to zero, and zero can mean
    /// either an unset value or a real zero.
    /// </summary>
    public class CddbRecord {
        
        // List of track offsets
        public List<int> TrackOffsets;
        
        // Length of the disk in Seconds
        public int DiskLength = 0;
        
        // Database revision number
        public int DatabaseRevision = 0;
        
        // Name of the Client Application
        public string ClientName;
        
        // Version of the Client Application
        public string ClientVersion;
        
        // Requesting-client-provided comments/keywords (lines beginning with 2
        // hash signs). (optional)
        public string ClientComments;
        
        // DiscID
        public uint DiscID = 0;
        
        // Artist name
        public string Artist;
        
        // Album Title
        public string Title;
        
        // List of track names.
        public List<string> TrackTitles;
        
        // Extended album data (optional).
        public string ExtendedData;
        
        // Extended track data (optional).
        public List<string> ExtendedTrackData;
        
        // Play order (optional).
        public List<int> PlayOrder;
        
        // Year of recording
        public int Year = 0;
        
        // Genre of Music
        public string Genre;
    }
}
