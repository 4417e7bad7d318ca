/*
 * Page for editing the server host and port that are stored through Common. Navigating to it fills
 * the text boxes from the saved settings. Save requires both fields, writes them to disk, points
 * the running App.Client at host:port and then leaves the page as Cancel does. Reset deletes the
 * saved settings and reloads whatever LoadFromDisk then returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace zaltania.MusicController
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        // Constructor
        public SettingsPage()
        {
            InitializeComponent();
        }

        // When page is navigated to load the saved settings
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            LoadSettings();

            // Only while a debugger is attached, an empty server box is filled with "localhost";
            // the port box is left as loaded.
            if (System.Diagnostics.Debugger.IsAttached && string.IsNullOrEmpty(txtServer.Text))
                txtServer.Text = "localhost";

            base.OnNavigatedTo(e);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // If either box is empty, the message is shown, nothing is saved and the page stays
            // open.
            if (string.IsNullOrEmpty(txtServer.Text) || string.IsNullOrEmpty(txtPort.Text))
            {
                MessageBox.Show("Please enter the hostname or IP of the PC running MusicServer");
                return;
            }

            // The client in use takes the new address too, joined as App.Client joins it.
            Settings s = new Settings(txtServer.Text, txtPort.Text);
            Common.SaveToDisk(s);
            App.Client.ServerPath = string.Format("{0}:{1}", s.Server, s.Port);

            // Reuses Cancel's navigation: it goes back when there is history, otherwise it opens
            // MainPage.
            Cancel_Click(sender, e);
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
            else
                this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));

        }

        private void Reset_Click(object sender, EventArgs e)
        {
            // Reset does not change App.Client's ServerPath; only Save does.
            Common.DeleteSettings();
            LoadSettings();
        }

        void LoadSettings()
        {
            Settings s = Common.LoadFromDisk();
            txtServer.Text = s.Server;
            txtPort.Text = s.Port;
            
        }
    }
}
