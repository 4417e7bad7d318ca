using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using zaltania.MusicServer;

namespace zaltania.MusicController
{
    public partial class App : Application
    {
        // Music MainViewModel Object
        private static MainViewModel viewModel = null;
        /// <summary>
        /// This is created on first use of Client and then kept for the life of the app; the settings
        /// page points it at a newly saved address.
        /// </summary>
        static WmpServiceClient _client;

        // Easy access to the root frame
        public PhoneApplicationFrame RootFrame { get; private set; }

        // Gets the music MainViewModel for the application.
        /// <returns>The music MainViewModel for the application.</returns>
        public static MainViewModel ViewModel
        {
            get
            {
                // Delay creation of the view model until necessary
                if (viewModel == null)
                    viewModel = new MainViewModel();

                return viewModel;
            }
        }

        public static WmpServiceClient Client
        {
            get 
            {
                // Settings are read here, on first access. A save on the settings page sets the
                // client's ServerPath.
                if (_client == null)
                {
                    // Load the settings
                    Settings settings = Common.LoadFromDisk();
                    // The address is server and port joined by a colon, for example "localhost"
                    // and "8080" give "localhost:8080".
                    _client = new WmpServiceClient(string.Format("{0}:{1}", settings.Server, settings.Port));
                    // Server replies and errors go to the shared view model. Reading ViewModel
                    // here creates it if it does not yet exist.
                    _client.OnDataReceived += new LoadData(ViewModel.LoadData);
                    _client.OnExceptionReceived += new LoadDataException(ViewModel.LoadException);                
                }
                return _client; 
            }
        }


        /// <summary>
        /// Set once by InitializePhoneApplication so a second call returns early.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        // Constructor
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {

        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // e.Handled is left unset, so without a debugger nothing else is done here.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so without a debugger the runtime's default handling
            // applies.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // CompleteInitializePhoneApplication runs on the first Navigated event and then
            // unsubscribes itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
