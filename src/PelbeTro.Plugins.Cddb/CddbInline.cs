namespace PelbeTro.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Documents;
    using PelbeTro.Utilities;

    /// <summary>
    /// Run that shows CD data looked up on CDDB. Field names what it shows: "Artist", "AlbumTitle",
    /// or the track fields joined by '_' (for example "TrackNumber_TrackTitle"), which give one
    /// line per track with the values separated by " - ". CddbTitle picks the match of that
    /// title, else the first match. When nothing is found the run keeps its text (saved with the
    /// document); with none, it shows its Field.
    /// </summary>
    public class CddbInline : MacroRun
    {
        public CddbInline()
        {
        }

        public CddbInline(string field, string cddbTitle, TextPointer insertionPosition)
            : base(insertionPosition)
        {
            this.Field = field;
            this.CddbTitle = cddbTitle;
            this.UpdateContent();
        }

        public string Field { get; set; }

        public string CddbTitle { get; set; }

        public override void UpdateContent()
        {
            if (string.IsNullOrEmpty(this.Text))
                this.Text = this.Field ?? string.Empty;
            if (this.Field == null)
                return;

            CDDBWrapper cddb = new CDDBWrapper();
            List<CddbQueryResult> results = new List<CddbQueryResult>();
            if (!cddb.Query(ref results) || results.Count == 0)
                return;
            CddbQueryResult result = results.Find(r => r.Title == this.CddbTitle) ?? results[0];
            CddbRecord record = new CddbRecord();
            if (!cddb.Read(result, ref record))
                return;

            string[] fields = this.Field.Split('_');
            if (Array.Exists(fields, f => f.StartsWith("Track")))
            {
                List<string> lines = new List<string>();
                int count = record.TrackTitles != null ? record.TrackTitles.Count : 0;
                for (int track = 0; track < count; track++)
                    lines.Add(string.Join(" - ", Array.ConvertAll(fields, f => GetValue(record, f, track))));
                this.Text = string.Join("\n", lines.ToArray());
            }
            else
            {
                this.Text = string.Join(" - ", Array.ConvertAll(fields, f => GetValue(record, f, -1)));
            }
        }

        /// <summary>
        /// Track offsets count frames, 75 a second; the last track runs to the disc length, which
        /// counts seconds. A length shows as m:ss.
        /// </summary>
        private static string GetValue(CddbRecord record, string field, int track)
        {
            switch (field)
            {
                case "Artist":
                case "TrackArtist":
                    return record.Artist;
                case "AlbumTitle":
                    return record.Title;
                case "TrackNumber":
                    return (track + 1).ToString();
                case "TrackTitle":
                    return record.TrackTitles[track];
                case "TrackLength":
                    if (record.TrackOffsets == null || track >= record.TrackOffsets.Count)
                        return string.Empty;
                    int start = record.TrackOffsets[track] / 75;
                    int end = track + 1 < record.TrackOffsets.Count ? record.TrackOffsets[track + 1] / 75 : record.DiskLength;
                    return TimeSpan.FromSeconds(end - start).ToString(@"m\:ss");
            }
            return string.Empty;
        }
    }
}
