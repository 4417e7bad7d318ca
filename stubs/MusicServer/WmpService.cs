// Stand-in for the PC-side music server: serves the app's WmpService commands over HTTP on localhost,
// from a library file of made-up songs, with the player's state (playlist, current song, play state,
// time played, volume, mute) kept in memory. Nothing is played; each request is logged with the state it leaves.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace zaltania.MusicServer
{
    public class WmpService
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _libraryFile;
        List<(FileItem Song, string Genre)> _library;
        TimeSpan _played;
        DateTime _since;

        public List<FileItem> Playlist { get; private set; } = new List<FileItem>();
        public int Current { get; private set; } = -1;
        public string State { get; private set; } = "stopped";
        public int Volume { get; private set; } = 50;
        public bool Muted { get; private set; }
        public ManualResetEvent Stopped { get; } = new ManualResetEvent(false);
        /// <summary>The commands served, in order.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Library lines: file path, title, album, artist, genre, duration, tab-separated.</summary>
        public WmpService(string libraryFile, int port)
        {
            _libraryFile = libraryFile;
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/MusicServer/WmpService/", port));
            Load();
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
            Stopped.Set();
        }

        void Load()
        {
            _library = File.ReadAllLines(_libraryFile).Where(l => l.Trim() != "").Select(l => l.Split('\t'))
                .Select(f => (new FileItem(f[0], f[1]) { AlbumName = f[2], AlbumArtist = f[3], Duration = f[5] }, f[4])).ToList();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                string command = context.Request.Url.Segments.Last();
                object reply;
                lock (_listener)
                {
                    reply = Handle(command, context.Request.QueryString);
                    Log.Add(command);
                    Console.WriteLine("{0} {1} -> {2}: song {3} of {4}{5}, volume {6}{7}", command, string.Join(" ", context.Request.QueryString.AllKeys.Where(k => k != "uniqueme").Select(k => k + "=" + context.Request.QueryString[k])),
                        State, Current + 1, Playlist.Count, Current >= 0 ? " (" + Playlist[Current].Title + ")" : "", Volume, Muted ? ", muted" : "");
                }
                if (reply == null)
                    context.Response.StatusCode = 404;
                else
                    new DataContractJsonSerializer(reply.GetType()).WriteObject(context.Response.OutputStream, reply);
                context.Response.Close();
                if (command == "Shutdown")
                    Stop();
            }
        }

        /// <summary>The reply to one command, or null for a command the server doesn't have.</summary>
        object Handle(string command, NameValueCollection q)
        {
            switch (command)
            {
                case "Initialize":
                    Load();
                    return true;
                case "GetVersion":
                    return typeof(WmpService).Assembly.GetName().Version.ToString();
                case "Play":
                    if (Playlist.Count == 0)
                        return false;
                    if (State != "playing")
                        Play(Math.Max(Current, 0), State == "paused" ? _played : TimeSpan.Zero);
                    return true;
                case "Pause":
                    if (State == "playing")
                    {
                        _played = Position();
                        State = "paused";
                    }
                    return true;
                case "Stop":
                    State = "stopped";
                    _played = TimeSpan.Zero;
                    return true;
                case "Next":
                    if (Current + 1 < Playlist.Count)
                        Play(Current + 1, TimeSpan.Zero);
                    return CurrentItem();
                case "Previous":
                    if (Current > 0)
                        Play(Current - 1, TimeSpan.Zero);
                    return CurrentItem();
                case "GetCurrentItem":
                    return CurrentItem();
                case "ToggleMute":
                    Muted = !Muted;
                    return true;
                case "VolumeUp":
                    Volume = Math.Min(100, Volume + 10);
                    return true;
                case "VolumeDown":
                    Volume = Math.Max(0, Volume - 10);
                    return true;
                case "Shutdown":
                    return true;
                case "SelectPlaylistItem":
                    int index = Playlist.FindIndex(f => f.FilePath == q["item"]);
                    if (index < 0)
                        return false;
                    Play(index, TimeSpan.Zero);
                    return true;
                case "AddItemsToPlaylist":
                    var sent = (List<FileItem>)new DataContractJsonSerializer(typeof(List<FileItem>)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(q["items"])));
                    var songs = sent.Select(f => _library.FirstOrDefault(s => s.Song.FilePath == f.FilePath).Song).ToList();
                    return !songs.Contains(null) && Add(songs, bool.Parse(q["createNew"]));
                case "SetAlbum":
                    return Add(Album(q["albumName"]), !bool.Parse(q["addToPlaylist"]));
                case "GetAlbumItems":
                    return Album(q["albumName"]);
                case "GetPlaylistItems":
                    return Playlist;
                case "GetSearchResults":
                    return Search(q["searchText"] ?? "", (SearchType)int.Parse(q["albumPivot"]));
                case "GetCurrentItemArt":
                    string art = Current < 0 ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_libraryFile)), Path.GetDirectoryName(Playlist[Current].FilePath),
                        bool.Parse(q["getLarge"]) ? "Folder.jpg" : "AlbumArtSmall.jpg");
                    return new AlbumArt { Data = art != null && File.Exists(art) ? File.ReadAllBytes(art) : new byte[0] };
            }
            return null;
        }

        List<FileItem> Album(string albumName)
        {
            return _library.Where(s => s.Song.AlbumName == albumName).Select(s => s.Song).ToList();
        }

        /// <summary>Case-insensitive "contains"; album, artist and genre searches give one item per album.</summary>
        List<FileItem> Search(string text, SearchType type)
        {
            var hits = _library.Where(s => (type == SearchType.Album ? s.Song.AlbumName : type == SearchType.Artist ? s.Song.AlbumArtist
                : type == SearchType.Genre ? s.Genre : s.Song.Title).Contains(text, StringComparison.OrdinalIgnoreCase)).Select(s => s.Song);
            if (type == SearchType.SongTitle)
                return hits.ToList();
            return hits.GroupBy(s => s.AlbumName).Select(g => new FileItem("", g.Key) { AlbumName = g.Key, AlbumArtist = g.First().AlbumArtist }).ToList();
        }

        /// <summary>A new playlist starts playing its first song; otherwise the songs are appended.</summary>
        bool Add(List<FileItem> songs, bool createNew)
        {
            if (songs.Count == 0)
                return false;
            if (createNew)
            {
                Playlist = songs;
                Play(0, TimeSpan.Zero);
            }
            else
                Playlist.AddRange(songs);
            return true;
        }

        void Play(int index, TimeSpan played)
        {
            Current = index;
            _played = played;
            _since = DateTime.Now;
            State = "playing";
        }

        TimeSpan Position()
        {
            return State == "playing" ? _played + (DateTime.Now - _since) : _played;
        }

        List<FileItem> CurrentItem()
        {
            if (Current < 0)
                return new List<FileItem>();
            FileItem song = Playlist[Current];
            return new List<FileItem> { new FileItem(song.FilePath, song.Title) { AlbumName = song.AlbumName, AlbumArtist = song.AlbumArtist, Duration = song.Duration, Position = Position().ToString(@"m\:ss") } };
        }
    }
}
