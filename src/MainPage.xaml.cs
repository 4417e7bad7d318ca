/*
 * Start page of the app: it binds to the shared view model, and on arrival it either sends a
 * first-run user to settings or asks the server for its version. Each tap becomes a single call on
 * the shared client. A search both sends the request and opens LibPivot with the text and type in
 * its query string. The results are filled into LibraryItems by MainViewModel.LoadData, not here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using zaltania.MusicServer;

namespace zaltania.MusicController
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Bindings on this page resolve against App.ViewModel, the object the client's replies
            // update, so the same data shows on every page bound to it.
            DataContext = App.ViewModel;
        }

        /// <summary>
        /// A first run opens the settings page. Otherwise, until the server has told its version, the
        /// network is checked and the version asked; the view model checks the reply.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (Common.LoadFromDisk().FirstRun)
            {
                // Posted through the dispatcher so the navigation to settings starts after this
                // OnNavigatedTo returns rather than inside it.
                Dispatcher.BeginInvoke(() => { NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative)); });
            }
            else if (App.ViewModel.ServerVersion == null)
            {
                Common.GetNetworkInterfaceType((type) =>
                {
                    if (type == NetworkInterfaceType.None)
                        Dispatcher.BeginInvoke(() => { MessageBox.Show("No network connection. Music Controller needs one to reach Music Server."); });
                });
                // Sent without waiting for the network check. While ServerVersion stays null, as
                // after a failed request, each visit to this page asks again.
                App.Client.GetVersion();
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Each search button's Tag names its SearchType.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            string searchFor = ((FrameworkElement)sender).Tag.ToString();
            // Enum.Parse throws unless the button's Tag is exactly a SearchType name, such as
            // "SongTitle". The request goes out before the navigation, so LibPivot can appear
            // before its results do.
            App.Client.GetSearchResults(txtSearch.Text, (SearchType)Enum.Parse(typeof(SearchType), searchFor));
            // UrlEncode keeps an & or = typed into the search box from being read by LibPivot as
            // the start of a new parameter.
            this.NavigationService.Navigate(new Uri(string.Format("/LibPivot.xaml?searchText={0}&searchFor={1}", System.Net.HttpUtility.UrlEncode(txtSearch.Text), searchFor), UriKind.Relative));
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
            this.NavigationService.Navigate(new Uri("/PlayList.xaml", UriKind.Relative));
        }

        private void VolumeUp_Click(object sender, EventArgs e)
        {
            App.Client.VolumeUp();
        }

        private void VolumeDown_Click(object sender, EventArgs e)
        {
            App.Client.VolumeDown();
        }

        private void Mute_Click(object sender, EventArgs e)
        {
            App.Client.ToggleMute();
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void Shutdown_Click(object sender, EventArgs e)
        {
            App.Client.Shutdown();
        }
    }
}
