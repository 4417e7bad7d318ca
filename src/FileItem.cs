using System.Runtime.Serialization;

namespace zaltania.MusicServer
{
    /// <summary>
    /// One song or album as the music server sends it.
    /// </summary>
    [DataContract]
    public class FileItem
    {
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string AlbumName { get; set; }
        [DataMember]
        public string AlbumArtist { get; set; }
        [DataMember]
        public string Duration { get; set; }
        [DataMember]
        public string Position { get; set; }

        public FileItem(string filePath, string title)
        {
            FilePath = filePath;
            Title = title;
        }
    }

    /// <summary>
    /// The bytes of the current song's album art; empty when it has none.
    /// </summary>
    [DataContract]
    public class AlbumArt
    {
        [DataMember]
        public byte[] Data { get; set; }
    }

    public enum SearchType
    {
        Album,
        Artist,
        SongTitle,
        Genre
    }
}
