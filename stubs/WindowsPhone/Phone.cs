// Stand-in for the Windows Phone SDK (Microsoft.Phone) and the phone toolkit: only the members that the
// app, its views and the phone driver use. Pages are made from their embedded XAML; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Navigation here is synchronous: the page is built, shown and given OnNavigatedTo before
    /// Navigate returns, unlike the phone, where navigation completes later.
    /// </summary>
    public class PhoneApplicationPage : FrameworkElement
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }
    }

    /// <summary>Makes each page from the XAML resource of its path, and keeps the pages to go back to.</summary>
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly List<PhoneApplicationPage> _backStack = new List<PhoneApplicationPage>();

        public object Content { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split('?');
            Assembly app = Application.Current.GetType().Assembly;
            var xaml = Xaml.Read(app, parts[0].TrimStart('/'));
            Type type = xaml == null ? null : app.GetType(xaml.Attribute(Xaml.X + "Class").Value);
            if (type == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Exception = new InvalidOperationException("No page at " + source) });
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.NavigationService = new NavigationService(this);
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split('=');
                page.NavigationContext.QueryString[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv.Length > 1 ? kv[1] : "");
            }
            if (Content != null)
                _backStack.Add((PhoneApplicationPage)Content);
            Show(page);
            return true;
        }

        public void GoBack()
        {
            PhoneApplicationPage page = _backStack.Last();
            _backStack.Remove(page);
            Show(page);
        }

        /// <summary>Raises Navigated, calls OnNavigatedTo, then loads the page: a Pivot at -1 goes to 0.</summary>
        void Show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            foreach (Pivot pivot in page.Descendants().OfType<Pivot>().Where(p => p.SelectedIndex < 0))
                pivot.SelectedIndex = 0;
        }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }
    }

    public class PivotItem : FrameworkElement
    {
        public object Header { get; set; }
    }

    public class ContextMenu : FrameworkElement
    {
    }

    public class MenuItem : FrameworkElement
    {
        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class PerformanceProgressBar : FrameworkElement
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void Tap()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub, unlike the phone, which raises
        /// them when the app is left and resumed.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The stand-in phone's app is unpaid: always a trial, unless a test's own call sets Trial.</summary>
    public class LicenseInformation
    {
        /// <summary>Set by tests only.</summary>
        public static bool Trial = true;

        public bool IsTrial()
        {
            return Trial;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        /// <summary>
        /// This only prints, unlike the phone, where it opens the app's Marketplace details page.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("[marketplace] the app's marketplace page would open here");
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211 }

    /// <summary>Reads the machine's own network state.</summary>
    public static class NetworkInterface
    {
        /// <summary>Set by tests only, to stand for a phone with no network; null reads the machine.</summary>
        public static NetworkInterfaceType? Simulated;

        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                    n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
                return Simulated ?? (up == null ? NetworkInterfaceType.None
                    : up.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet);
            }
        }
    }
}
