extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Net.NetworkInformation;
using WindowsPhone;
using Xunit;
using zaltania.MusicController;
using WmpService = server::zaltania.MusicServer.WmpService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// One launch of the app on the stand-in phone, paid unless asked otherwise, with the server
    /// stand-in on a free port of localhost and the settings pointing at it.
    /// </summary>
    public sealed class Launch : IDisposable
    {
        public readonly Phone Phone = new Phone();
        public readonly WmpService Server;
        public readonly int Port;

        public Launch(bool saved = true, bool trial = false)
        {
            // A launch is a new process on the phone: the app's static state starts afresh.
            typeof(App).GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(App).GetField("_client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Common).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(Common), true));
            LicenseInformation.Trial = trial;
            NetworkInterface.Simulated = null;
            Phone.Input = TextReader.Null;
            Port = FreePort();
            Server = StartServer(Port);
            Common.DeleteSettings();
            if (saved)
                Common.SaveToDisk(new Settings("localhost", Port.ToString()));
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public static WmpService StartServer(int port)
        {
            var server = new WmpService(Path.Combine(AppContext.BaseDirectory, "library.txt"), port);
            server.Start();
            return server;
        }

        /// <summary>A server on localhost that answers every request with a page that is no JSON.</summary>
        public static int Unreadable()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(() => { while (true) listener.GetContext().Response.Close(Encoding.UTF8.GetBytes("<html>not json</html>"), false); }) { IsBackground = true }.Start();
            return port;
        }

        public MainViewModel ViewModel
        {
            get { return App.ViewModel; }
        }

        public Launch Start()
        {
            Phone.Start(new App(), "/MainPage.xaml");
            return this;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
