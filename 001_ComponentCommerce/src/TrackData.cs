/*
 * Row data for one collection track: its ids, dates, the 1-based TrackOrder as text, and the
 * assigned Song.
 */
namespace Component_Commerce
{
    public class TrackData : ScrollObjectData
    {
        public string Id;
        public string IdAlbum;
        public string IdSong;
        public string DateAdded;
        public string LastUpdated;
        public string TrackOrder;
        
        public Content Song;
    }
}
