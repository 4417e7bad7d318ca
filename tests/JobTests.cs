using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using Xunit;
using zaltania.MusicController;

namespace tests
{
    /// <summary>One test for each job of the app, driven as a user drives it.</summary>
    public class JobTests
    {
        /// <summary>
        /// With no settings saved, the launch is expected to open SettingsPage and to send no
        /// request at all, so the server log stays empty.
        /// </summary>
        [Fact]
        public void FirstStartOpensTheSettingsPage()
        {
            using var l = new Launch(saved: false).Start();
            Assert.IsType<SettingsPage>(l.Phone.Page);
            Assert.Empty(l.Server.Log);
        }

        [Fact]
        public void SavedSettingsAreStoredAndUsedByTheRunningClient()
        {
            using var l = new Launch(saved: false).Start();
            l.Phone.Type("txtServer", "localhost");
            l.Phone.Type("txtPort", l.Port.ToString());
            l.Phone.Tap("save");
            Assert.IsType<MainPage>(l.Phone.Page);
            Assert.Equal(new[] { "GetVersion", "Initialize" }, l.Server.Log);

            // A second server on another port: after the port is changed and saved, the volume
            // request is expected to reach it, while the first server's log stays at its two
            // startup requests.
            int otherPort = Launch.FreePort();
            var other = Launch.StartServer(otherPort);
            l.Phone.Tap("settings");
            l.Phone.Type("txtPort", otherPort.ToString());
            l.Phone.Tap("save");
            l.Phone.Tap("volume up");
            // This server is not owned by the Launch, so the test stops it itself before reading
            // its log.
            other.Stop();
            Assert.Equal(otherPort.ToString(), Common.LoadFromDisk().Port);
            Assert.Equal(new[] { "VolumeUp" }, other.Log);
            Assert.Equal(2, l.Server.Log.Count);
        }

        [Fact]
        public void MatchingVersionSendsInitialize()
        {
            // The default launch has settings saved for its server, so it is expected to connect,
            // ask GetVersion, find a matching version and then send Initialize, with no message.
            using var l = new Launch().Start();
            Assert.Equal(Common.ClientVersion, l.ViewModel.ServerVersion);
            Assert.Equal(new[] { "GetVersion", "Initialize" }, l.Server.Log);
            Assert.Empty(l.Phone.Messages);
        }

        [Fact]
        public void NoNetworkIsShown()
        {
            using var l = new Launch();
            // The Launch constructor clears Simulated, so it must be set between constructing the
            // launch and Start.
            NetworkInterface.Simulated = NetworkInterfaceType.None;
            l.Start();
            Assert.Contains(l.Phone.Messages, m => m.StartsWith("No network connection."));
        }

        [Fact]
        public void SearchShowsResultsAndASwipeSearchesThatType()
        {
            using var l = new Launch().Start();
            // The upper-case text is expected to match "City of Glass", so the search must ignore
            // case.
            l.Phone.Type("txtSearch", "GLASS");
            l.Phone.Tap("album");
            Assert.IsType<LibPivot>(l.Phone.Page);
            Assert.Equal(new[] { "City of Glass" }, l.ViewModel.LibraryItems.Select(i => i.AlbumName));
            Assert.Single(l.Server.Log, "GetSearchResults");

            // After the swipe the same search text is expected to list one song file.
            l.Phone.Swipe(2);
            Assert.Equal(new[] { "music/City of Glass/02 Glass Steps.mp3" }, l.ViewModel.LibraryItems.Select(i => i.FilePath));
        }

        [Fact]
        public void ResultMenusPlayAddAndShow()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("album");
            l.Phone.Hold("AlbumListBox", 0, "play");
            // The first album's menu play is expected to put its three songs on the playlist and
            // start playing; adding the second album's two songs then makes 3 + 2 = 5.
            Assert.Equal(3, l.Server.Playlist.Count);
            Assert.Equal("playing", l.Server.State);
            l.Phone.Hold("AlbumListBox", 1, "add to playlist");
            Assert.Equal(5, l.Server.Playlist.Count);

            l.Phone.Swipe(2);
            // "play song" is expected to leave that one song alone on the playlist.
            l.Phone.Hold("SongsListBox", 5, "play song");
            Assert.Equal("Pulse Garden", l.Server.Playlist.Single().Title);
            l.Phone.Hold("SongsListBox", 5, "show album");
            Assert.Equal("night engines", ((AlbumDetails)l.Phone.Page).piAlbum.Header);
        }

        [Fact]
        public void AlbumDetailsPlayAndAddSongsAndTheAlbum()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("album");
            // The album's three songs are expected in PlaylistItems, which this page lists.
            l.Phone.Hold("AlbumListBox", 2, "show album");
            Assert.Equal(3, l.ViewModel.PlaylistItems.Count);
            l.Phone.Hold("AlbumItemsListBox", 1, "play song");
            l.Phone.Hold("AlbumItemsListBox", 2, "add to playlist");
            Assert.Equal(new[] { "Copper Wire", "Signal Fade" }, l.Server.Playlist.Select(f => f.Title));

            // Playing the album and then adding it again gives 3 + 3 = 6 entries, and play is
            // expected to start at entry 0.
            l.Phone.Tap("play album");
            l.Phone.Tap("add album to playlist");
            Assert.Equal(6, l.Server.Playlist.Count);
            Assert.Equal(0, l.Server.Current);
        }

        [Fact]
        public void PlaylistPlaysTheChosenItemAndShowsWhatIsPlaying()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("album");
            l.Phone.Hold("AlbumListBox", 0, "play");
            l.Phone.Tap("playlist");
            Assert.Equal(3, l.ViewModel.PlaylistItems.Count);
            // Selecting a row is expected to play it, so the server's current index follows the
            // row.
            l.Phone.Select("playlistListBox", 2);
            Assert.Equal(2, l.Server.Current);
            l.Phone.Hold("playlistListBox", 1, "play song");
            Assert.Equal(1, l.Server.Current);

            l.Phone.Swipe(1);
            Assert.Equal("music/Harbor Lights/02 Salt and Rope.mp3", l.ViewModel.CurrentItem.FilePath);
            // The pattern asks for a m:ss position within the first ten seconds, such as 0:03.
            Assert.Matches(@"^0:0\d$", l.ViewModel.CurrentItem.Position);
            Assert.Contains("[album art, 380 bytes]", l.Phone.Screen());
        }

        [Fact]
        public void TransportTogglesPlayPauseAndMovesTheHighlight()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("album");
            l.Phone.Hold("AlbumListBox", 0, "play");
            l.Phone.Tap("playlist");
            l.Phone.Tap("play / pause");
            l.Phone.Tap("play / pause");
            Assert.Equal("paused", l.Server.State);
            l.Phone.Tap("next");
            // A non-null Background marks the highlighted row: next moves it from row 0 to row 1,
            // and previous moves it back.
            Assert.Equal(new[] { false, true, false }, l.ViewModel.PlaylistItems.Select(i => i.Background != null));
            l.Phone.Tap("previous");
            Assert.Equal(new[] { true, false, false }, l.ViewModel.PlaylistItems.Select(i => i.Background != null));
            Assert.Equal(l.Server.Playlist[0].FilePath, l.ViewModel.CurrentItem.FilePath);
            l.Phone.Tap("stop");
            Assert.Equal("stopped", l.Server.State);
        }

        [Fact]
        public void MainMenuSetsVolumeMuteAndShutsTheServerDown()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("volume up");
            // The volume is expected to move in steps of 10: one step up gives 60, then two steps
            // down give 40.
            Assert.Equal(60, l.Server.Volume);
            l.Phone.Tap("volume down");
            l.Phone.Tap("volume down");
            Assert.Equal(40, l.Server.Volume);
            l.Phone.Tap("mute");
            Assert.True(l.Server.Muted);
            l.Phone.Tap("shutdown");
            // Shutdown is checked by waiting up to five seconds on the server's Stopped handle.
            Assert.True(l.Server.Stopped.WaitOne(5000));
        }

        [Fact]
        public void TrialRefusesTheSixthRequestOfALaunch()
        {
            using var l = new Launch(trial: true).Start();
            l.Phone.Tap("volume up");
            l.Phone.Tap("volume up");
            l.Phone.Tap("volume up");
            // GetVersion and Initialize at start plus three volume ups make five requests, and the
            // volume goes from 60 to 80 through 70.
            Assert.Equal(80, l.Server.Volume);
            Assert.Empty(l.Phone.Messages);

            // This fourth tap would be the sixth request, so it is expected to be refused with the
            // trial message. The mute after it must be refused too without a second message, and
            // the log must stay at five.
            l.Phone.Tap("volume up");
            Assert.Contains("Trial is limited to five actions.", Assert.Single(l.Phone.Messages));
            l.Phone.Tap("mute");
            Assert.Single(l.Phone.Messages);
            Assert.Equal(5, l.Server.Log.Count);
        }

        [Fact]
        public void UnreachableServerShowsTheError()
        {
            using var l = new Launch();
            // Nothing is expected to listen on port 1 of localhost, so the connection is refused.
            // The error must come as one "Error: " message, and loading must end.
            Common.SaveToDisk(new Settings("localhost", "1"));
            l.Start();
            string message = Assert.Single(l.Phone.Messages);
            Assert.StartsWith("Error: ", message);
            Assert.Contains("refused", message);
            Assert.False(l.ViewModel.IsLoading);
        }
    }
}
