/*
 * Sends commands to the music server as HTTP GET requests and returns parsed replies through two
 * events. Each public command method builds a command path with an encoded query and passes it to
 * MakeRequest. MakeRequest checks the trial limit, makes the URL distinct, tracks a PendingRequest
 * and starts its download. When the download ends, PendingRequest picks a JSON type from the
 * command name in the URL and wraps the value in a WmpRequestResult. request_OnComplete then
 * raises either OnExceptionReceived or OnDataReceived, and subscribers tell replies apart by
 * Command.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using zaltania.MusicServer;
using System.Windows;
using System.Text.RegularExpressions;

namespace zaltania.MusicController
{
    public delegate void LoadData(WmpRequestResult result);
    public delegate void LoadDataException(Exception ex);

    public class WmpServiceClient
    {
        const string BASE_SERVICE_URL = "http://{0}/MusicServer/WmpService/{1}{2}uniqueme={3}";
        private delegate void RequestComplete(PendingRequest sender);

        public event LoadData OnDataReceived;
        public event LoadDataException OnExceptionReceived;

        /// <summary>
        /// Holds requests in flight from start to completion; the list is only read or changed
        /// under _objLock.
        /// </summary>
        private List<PendingRequest> _queuedRequests = new List<PendingRequest>();
        object _objLock = new object();

        private void MakeRequest(string requestUri)
        {
            // CheckTrial returns true once the trial limit is passed, and then no request is built
            // or sent.
            if (!Common.Instance.CheckTrial(true))
            {
                // A command that already has a query, such as "SetAlbum?albumName=...", gets "&"
                // before uniqueme; a bare command gets "?".
                string builtUri = string.Format(BASE_SERVICE_URL, _serverPath, requestUri, requestUri.IndexOf("?") > 0 ? "&" : "?", HttpUtility.UrlEncode(Guid.NewGuid().ToString()));
                Uri requestServiceUri = new Uri(builtUri);

                PendingRequest request = new PendingRequest(requestServiceUri);

                lock (_objLock)
                {
                    _queuedRequests.Add(request);
                }

                App.ViewModel.IsLoading = true;

                // The handler is attached before the download starts, so completion is always
                // routed back to this client.
                request.OnComplete += new RequestComplete(request_OnComplete);
                request.DownloadAsync();
            }
        }

        /// <summary>
        /// Removes the finished request and raises exactly one event: OnExceptionReceived when
        /// Error is set, otherwise OnDataReceived. With no subscriber, the outcome is dropped.
        /// </summary>
        void request_OnComplete(PendingRequest sender)
        {
            lock (_objLock)
            {
                _queuedRequests.Remove(sender);
            }

            if (sender.Error != null)
            {
                if (OnExceptionReceived != null)
                {
                    OnExceptionReceived(sender.Error);
                }
            }
            else
            {
                if (OnDataReceived != null)
                {
                    OnDataReceived(sender.Result);
                }
            }


        }

        /// <summary>
        /// The URL is built in MakeRequest, so a new value affects only requests made after the
        /// change.
        /// </summary>
        public string ServerPath
        {
            get { return _serverPath; }
            set { _serverPath = value; }
        }
        private string _serverPath;

        public WmpServiceClient(string serverPath)
        {
            _serverPath = serverPath;
        }

        public void Initialize()
        {
            MakeRequest("Initialize");
        }

        public void GetVersion()
        {
            MakeRequest("GetVersion");
        }

        public void SetAlbum(string albumName, bool addToPlaylist)
        {
            string requestUri = string.Format("SetAlbum?albumName={0}&addToPlaylist={1}", HttpUtility.UrlEncode(albumName), addToPlaylist);
            MakeRequest(requestUri);
        }

        /// <summary>
        /// Only Play changes this flag, so calling Pause or Stop directly leaves it as it was.
        /// </summary>
        bool _playPressed = false;

        public void Play()
        {
            // Calls alternate: the first sends Play, the second sends Pause, the third sends Play
            // again.
            if (!_playPressed)
            {
                MakeRequest("Play");
                _playPressed = true;
            }
            else
            {
                Pause();
                _playPressed = false;
            }
        }

        public void Stop()
        {
            MakeRequest("Stop");
        }

        public void Pause()
        {
            MakeRequest("Pause");
        }

        public void Next()
        {
            MakeRequest("Next");
        }

        public void Previous()
        {
            MakeRequest("Previous");
        }

        public void GetCurrentItem()
        {
            MakeRequest("GetCurrentItem");
        }

        public void ToggleMute()
        {
            MakeRequest("ToggleMute");
        }

        public void VolumeUp()
        {
            MakeRequest("VolumeUp");
        }

        public void VolumeDown()
        {
            MakeRequest("VolumeDown");
        }

        public void Shutdown()
        {
            MakeRequest("Shutdown");
        }

        public void SelectPlaylistItem(string item)
        {
            string requestUri = string.Format("SelectPlaylistItem?item={0}", HttpUtility.UrlEncode(item));
            MakeRequest(requestUri);
        }

        public void AddItemsToPlaylist(List<FileItem> items, bool createNew)
        {
            // An empty list sends nothing.
            if (items.Count > 0)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The list is serialized to JSON and carried URL-encoded in the items query
                    // value.
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<FileItem>));
                    serializer.WriteObject(stream, items);

                    // The stream is rewound so the reader starts at the first written byte.
                    stream.Position = 0;

                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string s = sr.ReadToEnd();
                        string requestUri = string.Format("AddItemsToPlaylist?items={0}&createNew={1}", HttpUtility.UrlEncode(s), createNew);
                        MakeRequest(requestUri);
                    }
                }
            }
        }

        public void GetAlbumItems(string albumName)
        {
            string requestUri = string.Format("GetAlbumItems?albumName={0}", HttpUtility.UrlEncode(albumName));
            MakeRequest(requestUri);
        }

        public void GetSearchResults(string searchText, SearchType sType)
        {
            // The search type is sent as its integer value, under the parameter name albumPivot.
            string requestUri = string.Format("GetSearchResults?searchText={0}&albumPivot={1}", HttpUtility.UrlEncode(searchText), HttpUtility.UrlEncode(((int)sType).ToString()));
            MakeRequest(requestUri);
        }

        public void GetPlaylistItems()
        {
            MakeRequest("GetPlaylistItems");
        }

        public void GetCurrentItemArt(bool getLarge)
        {
            // The flag formats as "True" or "False" in the query.
            string requestUri = string.Format("GetCurrentItemArt?getLarge={0}", getLarge);
            MakeRequest(requestUri);
        }

        public void AddItemToPlaylist(FileItem item, bool createNew)
        {
            // Wraps the item in a one-element list so it takes the same path as
            // AddItemsToPlaylist.
            List<FileItem> items = new List<FileItem>();
            items.Add(item);

            AddItemsToPlaylist(items, createNew);
        }
        /// <summary>
        /// Owns one WebClient and one URL for a single command, and holds either its parsed Result
        /// or its Error for request_OnComplete.
        /// </summary>
        class PendingRequest
        {
            public WebClient Client;
            public Uri RequestUri;
            public WmpRequestResult Result;
            public Exception Error;

            public event RequestComplete OnComplete;
            public PendingRequest(Uri requestUri)
            {
                Client = new WebClient();
                RequestUri = requestUri;
            }
            public void DownloadAsync()
            {
                Client.OpenReadCompleted += new OpenReadCompletedEventHandler(Client_OpenReadCompleted);
                Client.OpenReadAsync(RequestUri);
            }

            void Client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
            {
                try
                {
                    // The transport error is copied first; when there is an error or no stream,
                    // nothing is parsed and Result stays null.
                    Error = e.Error;

                    if (Error == null && e.Result != null)
                    using (e.Result)
                    {
                        // The command is recovered from the path, which excludes the query. For
                        // example, /MusicServer/WmpService/GetSearchResults gives
                        // "GetSearchResults". Without a match, Result stays null.
                        Match m = Regex.Match(RequestUri.AbsolutePath, @"/MusicServer/WmpService/(?<command>\w+)", RegexOptions.Compiled);
                        if (m.Success)
                        {
                            var command = m.Groups["command"].Value;
                            DataContractJsonSerializer ser = null;

                            // The command name decides the JSON shape: file lists, album art, a
                            // version string, or a bool for every other command, such as Play,
                            // Stop or SetAlbum.
                            switch (command)
                            {
                                case "Next":
                                case "Previous":
                                case "GetCurrentItem":
                                case "GetAlbumItems":
                                case "GetPlaylistItems":
                                case "GetSearchResults":
                                    ser = new DataContractJsonSerializer(typeof(List<FileItem>));
                                    Result = new WmpRequestResult((List<FileItem>)ser.ReadObject(e.Result));

                                    break;
                                case "GetCurrentItemArt":
                                    ser = new DataContractJsonSerializer(typeof(AlbumArt));
                                    Result = new WmpRequestResult((AlbumArt)ser.ReadObject(e.Result));

                                    break;
                                case "GetVersion":
                                    ser = new DataContractJsonSerializer(typeof(string));
                                    Result = new WmpRequestResult((string)ser.ReadObject(e.Result));

                                    break;
                                default:
                                    ser = new DataContractJsonSerializer(typeof(bool));
                                    Result = new WmpRequestResult((bool)ser.ReadObject(e.Result));

                                    break;
                            }

                            // Every reply comes through the same event, so this name tells
                            // subscribers which call it answers.
                            Result.Command = command;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse or stream failure gives a false result with Error set, so the client
                    // raises OnExceptionReceived.
                    Result = new WmpRequestResult(false);
                    Error = ex;
                }

                // Raised on success, on transport errors and on parse failures alike, so the
                // request is always removed from the client's list.
                if (OnComplete != null)
                {
                    OnComplete(this);
                }
            }
        }
    }

    /// <summary>
    /// Each constructor fills one payload and leaves the rest at their defaults. StringResult
    /// starts as empty rather than null. BoolResult is true for list results, but false for string
    /// and art results.
    /// </summary>
    public class WmpRequestResult
    {
        private bool _boolResult;
        private string _stringResult = string.Empty;
        private List<string> _stringList;
        private List<FileItem> _fileList;
        private AlbumArt _art;
        private string _command;

        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public bool BoolResult { get { return _boolResult; } }
        public List<string> StringList { get { return _stringList; } }
        public List<FileItem> FileList { get { return _fileList; } }
        public AlbumArt Art { get { return _art; } }
        public string StringResult { get { return _stringResult; } }

        public WmpRequestResult(string result)
        {
            _stringResult = result;
        }

        public WmpRequestResult(AlbumArt art)
        {
            _art = art;
        }

        public WmpRequestResult(bool result)
            : this(result, null, null)
        {
        }

        public WmpRequestResult(List<string> stringList)
            : this(true, stringList, null)
        {
        }

        public WmpRequestResult(List<FileItem> fileList)
            : this(true, null, fileList)
        {
        }

        /// <summary>
        /// The bool, string-list and file-list constructors all chain here.
        /// </summary>
        public WmpRequestResult(bool result, List<string> stringList, List<FileItem> fileList)
        {
            _boolResult = result;
            _stringList = stringList;
            _fileList = fileList;
        }
    }
}
