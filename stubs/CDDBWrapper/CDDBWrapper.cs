// Stand-in for the outside CDDB client (CDDBWrapper), which read the disc in the CD drive and asked a CDDB server
// for its records. No drive is read and no server is called (none has an address here): Query finds no match and
// leaves the list empty, Read fills no record; both answer false, as a lookup that found nothing.
using System.Collections.Generic;

namespace PelbeTro.Utilities
{
    public class CDDBWrapper
    {
        public bool Query(ref List<CddbQueryResult> results)
        {
            return false;
        }

        public bool Read(CddbQueryResult result, ref CddbRecord record)
        {
            return false;
        }
    }
}
