/*
 * Holds what the pages bind to: library results, playlist, current item with its art, a loading
 * flag and the server version. It updates this state from client replies. LoadData picks the work
 * by the reply's Command: search results refill LibraryItems, album and playlist replies refill
 * PlaylistItems, and current-item replies replace CurrentItem and re-highlight both lists. Art
 * replies set the current item's image, and the version reply sets ServerVersion and may start
 * initialization. IsLoading is cleared by every reply and every error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using zaltania.MusicServer;

namespace zaltania.MusicController
{
    /// <summary>
    /// The view model shared by every page. The client's replies and errors arrive here on the UI
    /// thread.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Marks the rows of the item that is playing now.
        /// </summary>
        static readonly Brush HighlightBrush = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));

        ItemViewModel _currentItem;
        bool _isLoading;
        Version _serverVersion;

        /// <summary>
        /// Created once and only refilled in place, so list controls bound to them keep the same
        /// collection.
        /// </summary>
        public ObservableCollection<ItemViewModel> LibraryItems { get; private set; }
        public ObservableCollection<ItemViewModel> PlaylistItems { get; private set; }

        public ItemViewModel CurrentItem
        {
            get { return _currentItem; }
            set
            {
                if (value != _currentItem)
                {
                    _currentItem = value;
                    NotifyPropertyChanged("CurrentItem");
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// Null until the server has answered GetVersion.
        /// </summary>
        public Version ServerVersion
        {
            get { return _serverVersion; }
            set
            {
                // Version's != operator compares by value, so a reply carrying the same version as
                // before raises no change.
                if (value != _serverVersion)
                {
                    _serverVersion = value;
                    NotifyPropertyChanged("ServerVersion");
                }
            }
        }

        public MainViewModel()
        {
            LibraryItems = new ObservableCollection<ItemViewModel>();
            PlaylistItems = new ObservableCollection<ItemViewModel>();
        }

        public void LoadData(WmpRequestResult result)
        {
            IsLoading = false;
            if (result == null)
                return;

            switch (result.Command)
            {
                case "GetSearchResults":
                    Fill(LibraryItems, result.FileList);
                    break;
                case "GetAlbumItems":
                case "GetPlaylistItems":
                    Fill(PlaylistItems, result.FileList);
                    break;
                case "GetCurrentItem":
                case "Next":
                case "Previous":
                    // An empty FileList sets CurrentItem to null, and Highlight then clears the
                    // background of every row.
                    CurrentItem = result.FileList.Count > 0 ? ToItem(result.FileList[0]) : null;
                    Highlight(LibraryItems);
                    Highlight(PlaylistItems);
                    // Art is asked for only after GetCurrentItem, so after Next or Previous the
                    // new CurrentItem has no art until a later GetCurrentItem reply.
                    if (result.Command == "GetCurrentItem" && CurrentItem != null)
                        App.Client.GetCurrentItemArt(true);
                    break;
                case "GetCurrentItemArt":
                    if (CurrentItem != null)
                    {
                        BitmapImage image = null;
                        // Missing or zero-length data gives a null image, so art from the previous
                        // song is removed rather than kept.
                        if (result.Art != null && result.Art.Data != null && result.Art.Data.Length > 0)
                        {
                            image = new BitmapImage();
                            image.SetSource(new MemoryStream(result.Art.Data));
                        }
                        CurrentItem.AlbumArt = image;
                    }
                    break;
                case "GetVersion":
                    ServerVersion = new Version(result.StringResult);
                    if (Common.CheckVersions())
                        App.Client.Initialize();
                    break;
            }
        }

        public void LoadException(Exception ex)
        {
            IsLoading = false;
            MessageBox.Show(string.Format("Error: {0}", ex.Message));
        }

        /// <summary>
        /// Clear raises a reset and each Add one more change, so bound lists rebuild with rows in
        /// the server's order.
        /// </summary>
        void Fill(ObservableCollection<ItemViewModel> items, List<FileItem> files)
        {
            items.Clear();
            foreach (FileItem file in files)
                items.Add(ToItem(file));
        }

        /// <summary>
        /// Rows match by FilePath, not by object, because ToItem builds a new ItemViewModel for
        /// each reply; the same song in both lists is highlighted in both.
        /// </summary>
        void Highlight(ObservableCollection<ItemViewModel> items)
        {
            foreach (ItemViewModel item in items)
                item.Background = CurrentItem != null && item.FilePath == CurrentItem.FilePath ? HighlightBrush : null;
        }

        static ItemViewModel ToItem(FileItem file)
        {
            return new ItemViewModel
            {
                FilePath = file.FilePath,
                AlbumName = file.AlbumName,
                AlbumArtist = file.AlbumArtist,
                Duration = file.Duration,
                Position = file.Position
            };
        }
    }
}
