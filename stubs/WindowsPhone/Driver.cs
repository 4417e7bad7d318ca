// Stand-in for the phone itself: the XAML reader behind Application.LoadComponent, the one UI thread,
// and the driver (Phone) that does what a user's fingers do and shows the page as text.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    /// <summary>Builds objects from the XAML of a page or of the app.</summary>
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Read(Assembly assembly, string name)
        {
            using (Stream s = assembly.GetManifestResourceStream(name))
                return s == null ? null : XElement.Load(s);
        }

        /// <summary>An element whose type the stand-in lacks becomes a plain FrameworkElement.</summary>
        internal static object Build(XElement e, object component)
        {
            if (e.Name.LocalName == "DataTemplate")
                return new DataTemplate { Content = e.Elements().First(), Component = component };
            // Types are matched by local name only, ignoring the XML namespace, and an unknown
            // name gives a FrameworkElement here, whereas Silverlight's XAML reader throws a
            // XamlParseException.
            Type type = typeof(Xaml).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == e.Name.LocalName) ?? typeof(FrameworkElement);
            object o = Activator.CreateInstance(type);
            Apply(e, o, component);
            return o;
        }

        /// <summary>Sets the element's attributes on o, hooks its events to the component, and adds its children.</summary>
        internal static void Apply(XElement e, object o, object component)
        {
            Type type = o.GetType();
            foreach (XAttribute a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = a.Name.LocalName, value = a.Value;
                EventInfo ev = type.GetEvent(name);
                // Only string- and object-typed properties take literal text in this stub.
                // Silverlight converts the text to the property's type, so an attribute such as
                // Width="100", ignored here, is applied there.
                PropertyInfo p = type.GetProperty(name);
                // Attached properties such as Grid.Row, and attributes of namespaces other than
                // for x:Name, are skipped here, while Silverlight applies attached properties to
                // the element.
                if (a.Name == X + "Name")
                    ((FrameworkElement)o).Name = value;
                else if (a.Name.Namespace != XNamespace.None || name.Contains('.'))
                    continue;
                else if (ev != null)
                {
                    MethodInfo m = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidOperationException(string.Format("{0} has no handler {1} for {2}.{3}", component.GetType().Name, value, type.Name, name));
                    ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, component, m));
                }
                else if (value.StartsWith("{Binding") && o is FrameworkElement bound)
                    bound.Bindings[name] = value.Substring(8).TrimEnd('}').Replace("Path=", "").Trim();
                else if (value.StartsWith("{StaticResource"))
                {
                    // Looked up only in the component's own Resources and left unset when missing.
                    // Silverlight also searches enclosing elements and the application's
                    // resources, and throws when no key matches.
                    object resource = (component as FrameworkElement)?.Resources[value.Substring(15).TrimEnd('}').Trim()];
                    if (resource != null && p != null)
                        p.SetValue(o, resource);
                }
                else if (p != null && p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(object)))
                    p.SetValue(o, value);
            }
            foreach (XElement c in e.Elements())
            {
                int dot = c.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    Add(o, Build(c, component));
                    continue;
                }
                PropertyInfo p = type.GetProperty(c.Name.LocalName.Substring(dot + 1));
                foreach (XElement v in c.Elements())
                {
                    object child = Build(v, component);
                    if (p == null)
                        Add(o, child);
                    else if (p.GetValue(o) is IDictionary d)
                        d[v.Attribute(X + "Key").Value] = child;
                    else if (p.GetValue(o) is IList l)
                        l.Add(child);
                    else
                        p.SetValue(o, child);
                }
            }
        }

        static void Add(object parent, object child)
        {
            if (parent is ApplicationBar bar)
                bar.Buttons.Add(child);
            else if (parent is FrameworkElement p && child is FrameworkElement c)
            {
                c.Parent = p;
                p.Children.Add(c);
            }
        }
    }

    /// <summary>The phone's one UI thread: posts queue up and run in order when the driver runs them.</summary>
    internal class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        int _outstanding;

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _outstanding);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _outstanding);
        }

        /// <summary>Runs posts until none came for a moment and no asynchronous operation is outstanding.</summary>
        internal void RunUntilIdle(Action<Action> run, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (_queue.TryTake(out Action next, 50))
                    run(next);
                else if (Volatile.Read(ref _outstanding) == 0)
                    return;
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The app was still busy after " + timeout);
            }
        }
    }

    /// <summary>
    /// The driver: starts the app and does one user action at a time, then runs the UI thread until the
    /// app is idle. An exception that the app's UnhandledException leaves unhandled ends the app.
    /// </summary>
    public class Phone
    {
        internal static readonly UiThread UiThread = new UiThread();
        /// <summary>Where the answers to OK / Cancel questions are read.</summary>
        public static TextReader Input = Console.In;

        Application _app;

        public Phone()
        {
            MessageBox.Shown.Clear();
        }

        public bool Running { get; private set; }
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        /// <summary>The messages shown since the last action.</summary>
        public string[] Messages
        {
            get { return MessageBox.Shown.ToArray(); }
        }

        PhoneApplicationFrame Frame
        {
            get { return (PhoneApplicationFrame)_app.GetType().GetProperty("RootFrame").GetValue(_app); }
        }

        public PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)Frame.Content; }
        }

        public void Start(Application app, string uri)
        {
            _app = app;
            Running = true;
            Do(() =>
            {
                foreach (PhoneApplicationService service in app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                    service.Launch();
                Frame.Navigate(new Uri(uri, UriKind.Relative));
            });
        }

        /// <summary>Taps the app-bar button or menu item, or the button, with this text.</summary>
        public void Tap(string text)
        {
            var item = Page.ApplicationBar?.Buttons.Cast<ApplicationBarMenuItem>().Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == text);
            Button button = Page.Descendants().OfType<Button>().FirstOrDefault(b => Equals(b.Content, text));
            if (item == null && button == null)
                throw new ArgumentException("Nothing to tap named " + text);
            Do(() => { if (item != null) item.Tap(); else button.Tap(); });
        }

        public void Type(string textBox, string text)
        {
            TextBox box = Find<TextBox>(textBox);
            Do(() => box.Text = text);
        }

        public void Swipe(int pivotIndex)
        {
            Pivot pivot = Page.Descendants().OfType<Pivot>().FirstOrDefault();
            if (pivot == null || pivotIndex >= pivot.Items.Count)
                throw new ArgumentException("No pivot item " + pivotIndex);
            Do(() => pivot.SelectedIndex = pivotIndex);
        }

        public void Select(string listBox, int row)
        {
            ListBox list = Find<ListBox>(listBox);
            if (row >= list.Items.Count)
                throw new ArgumentException("No row " + row);
            Do(() => list.SelectedIndex = row);
        }

        /// <summary>Holds a row of the list and picks the context-menu item with this header.</summary>
        public void Hold(string listBox, int row, string header)
        {
            ListBox list = Find<ListBox>(listBox);
            MenuItem item = list.ItemTemplate.LoadContent(list.Items[row]).Descendants().OfType<MenuItem>().FirstOrDefault(m => Equals(m.Header, header))
                ?? throw new ArgumentException("No menu item " + header);
            Do(item.Tap);
        }

        /// <summary>Goes back a page; with none to go back to, the app closes.</summary>
        public void Back()
        {
            Do(() =>
            {
                if (Frame.CanGoBack)
                    Frame.GoBack();
                else
                {
                    foreach (PhoneApplicationService service in _app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                        service.Close();
                    Running = false;
                }
            });
        }

        T Find<T>(string name) where T : FrameworkElement
        {
            return Page.FindName(name) as T ?? throw new ArgumentException("No " + typeof(T).Name + " named " + name);
        }

        void Do(Action action)
        {
            MessageBox.Shown.Clear();
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UiThread);
            try
            {
                Run(action);
                UiThread.RunUntilIdle(Run, Timeout);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException ? ex.InnerException : ex;
                if (!_app.RaiseUnhandledException(inner))
                {
                    Running = false;
                    throw inner;
                }
            }
        }

        /// <summary>The page as text, and the messages shown since the last action.</summary>
        public string Screen()
        {
            var text = new StringBuilder("== " + Page.GetType().Name + " ==\n");
            Write(Page, text);
            if (Page.ApplicationBar != null)
                text.AppendLine("app bar: " + string.Join(" | ", Page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + "]")
                    .Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text))));
            foreach (string message in Messages)
                text.AppendLine("message: " + message);
            return text.ToString();
        }

        static void Write(FrameworkElement element, StringBuilder text)
        {
            foreach (FrameworkElement e in element.Children)
            {
                if (e is Pivot pivot)
                {
                    text.AppendLine(string.Join("  ", pivot.Children.Cast<PivotItem>().Select(i => i == pivot.SelectedItem ? "[" + i.Header + "]" : i.Header)));
                    if (pivot.SelectedItem != null)
                        Write((FrameworkElement)pivot.SelectedItem, text);
                    continue;
                }
                if (e is TextBox box)
                    text.AppendLine(box.Name + ": [" + box.Text + "]");
                else if (e is TextBlock block && block.Bindings.ContainsKey("Text"))
                    text.AppendLine(block.Text);
                else if (e is Button button)
                    text.AppendLine("(" + button.Content + ")");
                else if (e is Image image)
                    text.AppendLine(image.Source is BitmapImage art ? "[album art, " + art.Data.Length + " bytes]" : "[no album art]");
                else if (e is ListBox list)
                {
                    text.AppendLine(list.Name + ":");
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        FrameworkElement row = list.ItemTemplate.LoadContent(list.Items[i]);
                        string cells = string.Join(" | ", row.Descendants().OfType<TextBlock>().Select(b => b.Text));
                        text.AppendLine((row.Bound("Background", null) != null ? " *" : "  ") + i + ": " + cells);
                    }
                }
                Write(e, text);
            }
        }
    }
}
