/*
 * Shows search results on a four-tab pivot and forwards transport and context-menu commands to
 * App.Client. On arrival, the search text and search type come from the query string, and the
 * matching tab is selected through the dispatcher. Each later tab change requests results of that
 * tab's type for the same text. _searchFor records the type last requested, so returning to the
 * tab already shown sends nothing, and _firstLoad makes the first selection change after
 * construction send nothing at all.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using zaltania.MusicServer;

namespace zaltania.MusicController
{
    public partial class LibPivot : PhoneApplicationPage
    {
        private SearchType _searchFor;
        private string _searchText = "";
        private bool _firstLoad = true;

        // Constructor
        public LibPivot()
        {
            InitializeComponent();
            // Bindings on this page resolve against the shared App.ViewModel, including the
            // LibraryItems reset in AlbumItem_Click.
            DataContext = App.ViewModel;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string searchText = "";
            string searchFor = "";

            // When a query value is missing, the field keeps its earlier value, so an empty search
            // text stays "".
            if (NavigationContext.QueryString.TryGetValue("searchText", out searchText))
            {
                _searchText = searchText;
            }

            if (NavigationContext.QueryString.TryGetValue("searchFor", out searchFor))
            {
                // The parse ignores case, so "album" and "Album" both give SearchType.Album; a
                // value that names no member makes Enum.Parse throw.
                _searchFor = (SearchType)Enum.Parse(typeof(SearchType), searchFor, true);
            }

            switch (_searchFor)
            {
                case SearchType.Album:
                    // Queued on the dispatcher, so the tab changes after this override returns
                    // instead of during navigation.
                    Dispatcher.BeginInvoke(() => { mcPivot.SelectedIndex = 0; });
                    break;
                case SearchType.Artist:
                    Dispatcher.BeginInvoke(() => { mcPivot.SelectedIndex = 1; });
                    break;
                case SearchType.SongTitle:
                    Dispatcher.BeginInvoke(() => { mcPivot.SelectedIndex = 2; });
                    break;
                case SearchType.Genre:
                    Dispatcher.BeginInvoke(() => { mcPivot.SelectedIndex = 3; });
                    break;
            }

            base.OnNavigatedTo(e);
        }

        private void mcPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection change is skipped; only changes after it can send a request.
            if (_firstLoad)
            {
                _firstLoad = false;
                return;
            }

            // Tab index maps to type as 0 Album, 1 Artist, 2 SongTitle, 3 Genre, the same order
            // used in OnNavigatedTo. For example, after arriving with searchFor=album, swiping to
            // tab 1 sends an Artist search and sets _searchFor to Artist, and swiping back to tab
            // 1 later sends nothing.
            switch (mcPivot.SelectedIndex)
            {
                case 0:
                    if (_searchFor != SearchType.Album)
                    {
                        App.Client.GetSearchResults(_searchText, SearchType.Album);
                        _searchFor = SearchType.Album;
                    }
                    break;
                case 1:
                    if (_searchFor != SearchType.Artist)
                    {
                        App.Client.GetSearchResults(_searchText, SearchType.Artist);
                        _searchFor = SearchType.Artist;
                    }
                    break;
                case 2:
                    if (_searchFor != SearchType.SongTitle)
                    {
                        App.Client.GetSearchResults(_searchText, SearchType.SongTitle);
                        _searchFor = SearchType.SongTitle;
                    }
                    break;
                case 3:
                    if (_searchFor != SearchType.Genre)
                    {
                        App.Client.GetSearchResults(_searchText, SearchType.Genre);
                        _searchFor = SearchType.Genre;
                    }
                    break;
            }
        }

        private void Play_Click(object sender, EventArgs e)
        {
            // The client alternates between Play and Pause on each call, so this button acts as a
            // play/pause toggle.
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
            this.NavigationService.Navigate(new Uri("/PlayList.xaml", UriKind.Relative));
        }

        private void AlbumItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The menu item's Tag selects the action; a tag that matches no case does nothing.
                string action = menuItem.Tag.ToString();
                ItemViewModel itemData = menuItem.DataContext as ItemViewModel;
                if (itemData != null)
                {
                    switch (action)
                    {
                        case "show":
                            // The album name is URL-encoded so names containing '&', '?' or spaces
                            // survive as one query value.
                            this.NavigationService.Navigate(new Uri(string.Format("/AlbumDetails.xaml?albumName={0}", System.Net.HttpUtility.UrlEncode(itemData.AlbumName)), UriKind.Relative));
                            break;
                        case "play":
                            // The two album actions differ only in the flag: false for play, true
                            // to add the album to the playlist.
                            App.Client.SetAlbum(itemData.AlbumName, false);
                            break;
                        case "addtoplaylist":
                            App.Client.SetAlbum(itemData.AlbumName, true);
                            break;
                        case "playsong":
                            // Sends the single file with createNew true and an empty second
                            // FileItem value, then clears every library row's highlight.
                            App.Client.AddItemToPlaylist(new FileItem(itemData.FilePath, ""), true);
                            foreach (ItemViewModel item in App.ViewModel.LibraryItems)
                            {
                                item.Background = null;
                            }
                            break;
                    }

                }
            }
        }
    }
}
