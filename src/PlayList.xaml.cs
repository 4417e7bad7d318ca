/*
 * Page for the playlist and the current item, bound to App.ViewModel, which sends its requests
 * through App.Client. Switching pivot tabs asks the client for the matching data, and lastIndex
 * stops a repeat request when the same tab is reported again. Picking a playlist entry, through
 * either its context menu or the list selection, asks the client to select that entry by file
 * path. The app-bar buttons forward transport commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using zaltania.MusicServer;

namespace zaltania.MusicController
{
    public partial class PlayList : PhoneApplicationPage
    {
        // Constructor
        public PlayList()
        {
            InitializeComponent();

            // Set the data context of the page to the view model
            DataContext = App.ViewModel;
        }

        /// <summary>
        /// Starts at -1, so the first selection of tab 0 or 1 always triggers a request.
        /// </summary>
        int lastIndex = -1;
        private void plPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Make sure we don't refresh the items if the user hits the same tab
            if (lastIndex != plPivot.SelectedIndex)
            {

                // Only indexes 0 and 1 send anything and update lastIndex; for example, moving
                // from 0 to 2 and back to 0 leaves lastIndex at 0, so the playlist is not fetched
                // again.
                switch (plPivot.SelectedIndex)
                {
                    case 0:
                        App.Client.GetPlaylistItems();
                        lastIndex = plPivot.SelectedIndex;
                        break;
                    case 1:
                        App.Client.GetCurrentItem();
                        lastIndex = plPivot.SelectedIndex;
                        break;
                }
            }

        }

        private void PlaylistItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Only the "playsong" tag acts; other tags are ignored.
                string tag = menuItem.Tag.ToString();
                ItemViewModel itemData = menuItem.DataContext as ItemViewModel;
                if (itemData != null)
                {
                    switch (tag)
                    {
                        case "playsong":
                            App.Client.SelectPlaylistItem(itemData.FilePath);
                            break;
                    }
                }
            }
        }

        private void playlistListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses only the first newly added item, and a change that only removes items sends
            // nothing.
            if (e.AddedItems.Count > 0)
                App.Client.SelectPlaylistItem((e.AddedItems[0] as ItemViewModel).FilePath);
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
    }
}
