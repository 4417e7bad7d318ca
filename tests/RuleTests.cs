/*
 * Checks the rules under the jobs: the service client used on its own, the version check, reading
 * a damaged settings file and the settings page's refusals and reset. Replies come on other
 * threads, so the client tests collect them in BlockingCollections and wait up to ten seconds for
 * each.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using Xunit;
using zaltania.MusicController;
using zaltania.MusicServer;

namespace tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ClientReadsEachReplyByItsCommand()
        {
            using var l = new Launch();
            var client = new WmpServiceClient("localhost:" + l.Port);
            var results = new BlockingCollection<WmpRequestResult>();
            client.OnDataReceived += results.Add;
            // Takes the next reply in arrival order. Since each request waits for its reply before
            // the next is sent, each reply pairs with the request just made.
            WmpRequestResult Reply()
            {
                Assert.True(results.TryTake(out WmpRequestResult r, 10000));
                return r;
            }

            client.GetVersion();
            Assert.Equal(Common.ClientVersion.ToString(), Reply().StringResult);
            client.GetAlbumItems("Open Fields");
            Assert.Equal(2, Reply().FileList.Count);
            client.SetAlbum("Open Fields", false);
            Assert.True(Reply().BoolResult);
            client.GetCurrentItemArt(true);
            // An album with no art is expected to give art with empty data rather than no reply.
            Assert.Empty(Reply().Art.Data);
            client.SetAlbum("No Such Album", false);
            Assert.False(Reply().BoolResult);

            // An empty add is expected to leave IsLoading as it is, so the test clears it first
            // and checks it stays false.
            l.ViewModel.IsLoading = false;
            client.AddItemsToPlaylist(new List<FileItem>(), true);
            Assert.False(l.ViewModel.IsLoading);
        }

        [Fact]
        public void FailedOrUnreadableReplyRaisesOnlyTheExceptionOnce()
        {
            using var l = new Launch();
            var client = new WmpServiceClient("localhost:1");
            var errors = new BlockingCollection<Exception>();
            int data = 0;
            client.OnDataReceived += r => data++;
            client.OnExceptionReceived += errors.Add;

            client.GetVersion();
            Assert.True(errors.TryTake(out _, 10000));
            // The second failure comes from a reachable server whose page is not JSON, so it is a
            // reading error rather than a connection error.
            client.ServerPath = "localhost:" + Launch.Unreadable();
            client.GetVersion();
            Assert.True(errors.TryTake(out _, 10000));
            // The wait lets any late second exception or data event arrive before the test checks
            // that each failure raised exactly one exception and no data.
            Thread.Sleep(300);
            Assert.Empty(errors);
            Assert.Equal(0, data);
        }

        [Fact]
        public void VersionCheckNamesTheOlderSide()
        {
            using var l = new Launch();
            // A server version below the client's is expected to name the server as the side to
            // upgrade, and a higher one the controller. An equal version passes with no message.
            l.ViewModel.ServerVersion = new Version(0, 9);
            Assert.False(Common.CheckVersions());
            l.ViewModel.ServerVersion = new Version(99, 0);
            Assert.False(Common.CheckVersions());
            l.ViewModel.ServerVersion = Common.ClientVersion;
            Assert.True(Common.CheckVersions());
            Assert.Equal(new[] { "Please upgrade Music Server.", "Please upgrade Music Controller." }, l.Phone.Messages);
        }

        [Fact]
        public void UnreadableSettingsFileGivesTheDefaults()
        {
            using var l = new Launch();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile("MusicControllerSettings.dat")))
                writer.Write("not xml");
            Settings s = Common.LoadFromDisk();
            Assert.True(s.FirstRun);
            Assert.Equal("8732", s.Port);
            Assert.StartsWith("Error: ", Assert.Single(l.Phone.Messages));
        }

        [Fact]
        public void SettingsPageRefusesAnEmptyFieldResetsAndCancels()
        {
            using var l = new Launch().Start();
            l.Phone.Tap("settings");
            // An empty server field is expected to be refused with one message and to leave the
            // saved server unchanged.
            l.Phone.Type("txtServer", "");
            l.Phone.Tap("save");
            Assert.Equal(new[] { "Please enter the hostname or IP of the PC running MusicServer" }, l.Phone.Messages);
            Assert.Equal("localhost", Common.LoadFromDisk().Server);
            l.Phone.Tap("cancel");
            Assert.IsType<MainPage>(l.Phone.Page);

            l.Phone.Tap("settings");
            // Reset is expected to save first-run defaults and show an empty server field and port
            // 8732.
            l.Phone.Tap("reset");
            Assert.True(Common.LoadFromDisk().FirstRun);
            Assert.Contains("txtServer: []\ntxtPort: [8732]", l.Phone.Screen());
        }
    }
}
