using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    /// <summary>
    /// What a table or calendar shows: its type, the segment or site (or "lat,lon" for CyneDor), the tile and the sites.
    /// </summary>
    public class TableViewModelParameter
    {
        public TableViewType Type { get; }
        public string SegmentIdent { get; }
        public string Tile { get; }
        public JArray Guids { get; }
        public JObject Site { get; }

        public TableViewModelParameter(TableViewType type, string segmentIdent, string tile) : this(type, segmentIdent, tile, null, null)
        {
        }

        public TableViewModelParameter(TableViewType type, string segmentIdent, string tile, JArray guids, JObject site)
        {
            Type = type;
            SegmentIdent = segmentIdent;
            Tile = tile;
            Guids = guids;
            Site = site;
        }
    }
}
