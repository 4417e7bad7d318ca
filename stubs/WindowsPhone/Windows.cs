// Stand-in for the Silverlight for Windows Phone runtime (System.Windows and the namespaces under it)
// and its System.Net.HttpUtility: only the members that the app, its views and the phone driver use.
// Nothing is drawn; the driver (Driver.cs) shows a page as text.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public FrameworkElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.Split(";component/")[1];
            Xaml.Apply(Xaml.Read(component.GetType().Assembly, name), component, component);
        }

        /// <summary>Returns whether a handler marked the exception handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = ex };
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Records and prints each message; OKCancel asks the console, and no answer is Cancel.</summary>
    public static class MessageBox
    {
        internal static readonly List<string> Shown = new List<string>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            string text = caption == "" ? messageBoxText : caption + " " + messageBoxText;
            Shown.Add(text);
            Console.WriteLine("[message] " + text);
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            Console.WriteLine("[message] answer ok or cancel:");
            return Phone.Input.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement
    {
        object _dataContext;
        internal FrameworkElement Parent;
        internal readonly List<FrameworkElement> Children = new List<FrameworkElement>();
        /// <summary>Binding paths by property name, read against the DataContext when asked.</summary>
        internal readonly Dictionary<string, string> Bindings = new Dictionary<string, string>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public IDictionary Resources { get; } = new Dictionary<object, object>();
        public Dispatcher Dispatcher { get; } = new Dispatcher();

        public object DataContext
        {
            get { return _dataContext ?? Parent?.DataContext; }
            set { _dataContext = value; }
        }

        public object FindName(string name)
        {
            return Descendants().FirstOrDefault(e => e.Name == name);
        }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            return Children.SelectMany(c => c.Descendants().Prepend(c));
        }

        internal object Bound(string property, object value)
        {
            if (!Bindings.TryGetValue(property, out string path))
                return value;
            object o = DataContext;
            foreach (string part in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
                o = o?.GetType().GetProperty(part)?.GetValue(o);
            return o;
        }
    }

    /// <summary>Keeps its XAML and builds a row from it for each item.</summary>
    public class DataTemplate
    {
        internal System.Xml.Linq.XElement Content;
        internal object Component;

        internal FrameworkElement LoadContent(object item)
        {
            var row = (FrameworkElement)Xaml.Build(Content, Component);
            row.DataContext = item;
            return row;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Setting this has no effect here, unlike the phone, which then draws frame rate counters
        /// on screen.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Grid : FrameworkElement
    {
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBlock : FrameworkElement
    {
        string _text;

        public string Text
        {
            get { return Convert.ToString(Bound("Text", _text)); }
            set { _text = value; }
        }
    }

    public class Image : FrameworkElement
    {
        public object Source
        {
            get { return Bound("Source", null); }
        }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    /// <summary>The selection is kept as the item, so an item that leaves Items is no longer selected.</summary>
    public class Selector : FrameworkElement
    {
        object _selected;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        internal virtual IList Items
        {
            get { return Children; }
        }

        public object SelectedItem
        {
            get { return Items.Contains(_selected) ? _selected : null; }
        }

        public int SelectedIndex
        {
            get { return Items.IndexOf(_selected); }
            set
            {
                object old = SelectedItem, now = value >= 0 ? Items[value] : null;
                if (now == old)
                    return;
                _selected = now;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }));
            }
        }
    }

    public class ListBox : Selector
    {
        public DataTemplate ItemTemplate { get; set; }

        public object ItemsSource
        {
            get { return Bound("ItemsSource", null); }
        }

        internal override IList Items
        {
            get { return ItemsSource as IList ?? new object[0]; }
        }
    }
}

namespace System.Windows.Media
{
    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        /// <summary>
        /// The color is dropped in this stub, unlike the real brush, which keeps it in its Color
        /// property.
        /// </summary>
        public SolidColorBrush(Color color)
        {
        }
    }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        internal byte[] Data;

        /// <summary>
        /// The bytes are only copied and never decoded in this stub, unlike the real BitmapImage,
        /// which decodes them and fails on data that is not an image.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Data = copy.ToArray();
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Posts to the phone's one UI thread.</summary>
    public class Dispatcher
    {
        /// <summary>
        /// This returns nothing, unlike the real Dispatcher, which returns a DispatcherOperation
        /// for the queued call.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Phone.UiThread.Post(_ => a(), null);
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace System.Windows.Ink
{
    // The namespace is named by the first commit's using lines; the app uses nothing in it.
    internal class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    // The namespace is named by the first commit's using lines; the app uses nothing in it.
    internal class Storyboard
    {
    }
}

namespace System.ServiceModel
{
    // The namespace is named by the first commit's using lines; the app uses nothing in it.
    internal class CommunicationException
    {
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string str)
        {
            return WebUtility.UrlEncode(str);
        }
    }
}
