/*
 * Settings data serialized as XML by Common; the parameterless constructor gives first-run
 * defaults, and the two-argument one sets FirstRun to false.
 */
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace zaltania.MusicController
{
    public class Settings
    {
        public string Server = "";
        public string Port = "8732";
        public bool FirstRun = true;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object while loading.
        /// </summary>
        public Settings() { }

        public Settings(string server, string port)
        {
            Server = server;
            Port = port;
            FirstRun = false;
        }
    }
}
