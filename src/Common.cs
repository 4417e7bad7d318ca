/*
 * Provides app-wide helpers: a trial-action counter on one shared instance, version checks that
 * compare the server version held by App.ViewModel with this assembly's version, a background
 * network-type lookup, and XML persistence of Settings in isolated storage. SaveToDisk,
 * LoadFromDisk and DeleteSettings all use the same fixed file name, so a save is what a later load
 * reads back and a delete makes loads fall back to defaults. Save and load report storage or
 * serialization errors in a message box instead of throwing them.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows;
using System.Threading;
using zaltania.MusicServer;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Marketplace;

namespace zaltania.MusicController
{
    public class Common
    {
        const string FileName = "MusicControllerSettings.dat";

        /// <summary>
        /// Created when the type is first used; with the private constructor this is the only
        /// instance, so every caller of CheckTrial shares one _actions count.
        /// </summary>
        static Common _instance = new Common();

        internal static Common Instance { get { return _instance; } }
        int _actions;

        private Common() { }

        /// <summary>
        /// Counts one action per call while in trial mode and returns true once the limit is
        /// passed, meaning the caller must not go on. The count lives only in memory, so it starts
        /// from zero on each launch. Calls one to five pass and the sixth and every later one are
        /// refused.
        /// </summary>
        internal bool CheckTrial(bool showMessage)
        {
            LicenseInformation licenseInformation = new LicenseInformation();

            if (licenseInformation.IsTrial())
            {
                _actions++;

                if (_actions > 5)
                {
                    // The message appears only when showMessage is true, and the call returns true
                    // whatever the user picks, so the action stays refused even after the
                    // marketplace page opens.
                    if(showMessage && MessageBox.Show("Trial is limited to five actions.", "OPEN MARKETPLACE?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
                        marketPlaceDetailTask.Show();
                    }

                    return true;
                }
            }

            return false;
        }

        internal static Version ClientVersion
        {
            get
            {
                string[] items = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' });
                return new Version(items[1].Trim().Replace("Version=", ""));
            }
        }

        internal static void GetNetworkInterfaceType(Action<NetworkInterfaceType> callback)
        {
            // The callback is passed as the work item's state and cast back inside, so it runs on
            // a thread-pool thread, not the caller's thread; UI work in it must be dispatched
            // back.
            ThreadPool.QueueUserWorkItem(
                            (o) =>
                            {
                                ((Action<NetworkInterfaceType>)o).Invoke(NetworkInterface.NetworkInterfaceType);
                            }
            , callback);

        }

        internal static bool CheckVersions()
        {
            if (App.ViewModel.ServerVersion < ClientVersion)
            {
                MessageBox.Show("Please upgrade Music Server.");
                return false;
            }
            else if (App.ViewModel.ServerVersion > ClientVersion)
            {
                MessageBox.Show("Please upgrade Music Controller.");
                return false;
            }

            return true;
        }

        internal static void SaveToDisk(Settings s)
        {
            // Null is rejected before the try block, so this exception reaches the caller, unlike
            // storage errors.
            if (s == null)
                throw new ArgumentNullException();

            try
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Any earlier file is removed so that the new XML is written into an empty
                    // file.
                    if (isoFile.FileExists(FileName))
                    {
                        isoFile.DeleteFile(FileName);
                    }

                    using (IsolatedStorageFileStream isoStream = isoFile.CreateFile(FileName))
                    {
                        using (StreamWriter writer = new StreamWriter(isoStream))
                        {
                            XmlSerializer ser = new XmlSerializer(s.GetType());
                            ser.Serialize(writer, s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown, so the caller cannot tell that the save
                // failed.
                MessageBox.Show(string.Format("Error: {0}", ex.Message));
            }
        }
        internal static Settings LoadFromDisk()
        {
            // This default instance is returned when no file exists or when reading or parsing
            // fails.
            Settings s = new Settings();

            try
            {
                using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoFile.FileExists(FileName))
                    {
                        using (var isoStream = isoFile.OpenFile(FileName, FileMode.Open))
                        {
                            using (StreamReader reader = new StreamReader(isoStream))
                            {
                                XmlSerializer ser = new XmlSerializer(s.GetType());
                                // The whole file is read into a string first and then deserialized
                                // from that string.
                                s = (Settings)ser.Deserialize(new StringReader(reader.ReadToEnd()));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex.Message));
            }

            return s;


        }

        /// <summary>
        /// There is no catch here, so isolated-storage errors propagate to the caller.
        /// </summary>
        internal static void DeleteSettings()
        {
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.FileExists(FileName))
                {
                    isoFile.DeleteFile(FileName);
                }
            }
        }
    }
}
