/*
 * Page that shows one album's tracks and sends playback commands to the shared App.Client, binding
 * to the shared App.ViewModel. On navigation it takes the album name from the query string, asks
 * the client for that album's items and shows the name in lower case as the pivot header.
 * Context-menu items and app-bar buttons each forward a single call to the client, and the
 * album-wide actions reuse the stored album name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace zaltania.MusicController
{
    public partial class AlbumDetails : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the album from the most recent navigation that supplied one; it starts empty, so
        /// nothing is requested until a name arrives.
        /// </summary>
        private string _albumName = string.Empty;

        // Constructor
        public AlbumDetails()
        {
            InitializeComponent();

            // Set the data context of the page to the view model
            DataContext = App.ViewModel;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // When the query has no albumName, the field keeps the last album, so that album is
            // requested again.
            string albumName = "";
            if (NavigationContext.QueryString.TryGetValue("albumName", out albumName))
                _albumName = albumName;

            // Skips both the request and the header change when no album has been supplied yet or
            // the query gave an empty name.
            if (!string.IsNullOrEmpty(_albumName))
            {
                App.Client.GetAlbumItems(_albumName);
                // For example, "Abbey Road" is shown as "abbey road".
                piAlbum.Header = _albumName.ToLower();
            }

            base.OnNavigatedTo(e);
        }


        private void AlbumItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The tag picks the action; a tag matching neither case below does nothing.
                string tag = menuItem.Tag.ToString();
                ItemViewModel itemData = menuItem.DataContext as ItemViewModel;
                if (itemData != null)
                {
                    // Only the item's file path is passed on; the second argument is an empty
                    // string.
                    zaltania.MusicServer.FileItem fileItem = new zaltania.MusicServer.FileItem(itemData.FilePath,"");
                    switch (tag)
                    {
                        case "playsong":
                            // playsong passes true and addtoplaylist passes false to the same
                            // call; after playsong, every playlist row's Background is reset to
                            // null.
                            App.Client.AddItemToPlaylist(fileItem, true);
                            foreach (ItemViewModel item in App.ViewModel.PlaylistItems)
                                item.Background =  null;
                            break;
                        case "addtoplaylist":
                            App.Client.AddItemToPlaylist(fileItem, false);
                            break;
                    }
                }
            }

        }

        private void Play_Click(object sender, EventArgs e)
        {
            App.Client.Play();
        }

        private void Stop_Click(object sender, EventArgs e)
        {
            App.Client.Stop();
        }

        private void Next_Click(object sender, EventArgs e)
        {
            App.Client.Next();
        }

        private void Previous_Click(object sender, EventArgs e)
        {
            App.Client.Previous();
        }

        private void OpenPlaylist_Click(object sender, EventArgs e)
        {
            // Show the playlist
            this.NavigationService.Navigate(new Uri("/PlayList.xaml", UriKind.Relative));    
        }

        private void PlayAlbum_Click(object sender, EventArgs e)
        {
            // Sends whatever _albumName holds, with false here and true in
            // AddAlbumToPlaylist_Click.
            App.Client.SetAlbum(_albumName, false);
        }

        private void AddAlbumToPlaylist_Click(object sender, EventArgs e)
        {
            App.Client.SetAlbum(_albumName, true);
        }
    }
}
