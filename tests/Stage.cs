using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MediaCenter;
using Newtonsoft.Json.Linq;
using XbmcMediaInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in media center on free ports, from a copy of a sample data file in a
    /// folder of its own, and sets up the plug-in against it as the host does.
    /// </summary>
    public class Stage : IDisposable
    {
        public string Folder;
        public string DataFile;
        public JObject Data;
        public int HttpPort = FreePort();
        public int JsonPort = FreePort();
        /// <summary>
        /// Plug-ins of earlier tests still poll their old ports, so no port is used twice.
        /// </summary>
        static int lastPort = new Random().Next(20000, 40000);
        MediaCenterServer server;
        xbmcMediaInterface plugin;

        public Stage(string sample = "xbmc12.json")
        {
            Console.SetOut(TextWriter.Null);
            Folder = NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample")))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            DataFile = Path.Combine(Folder, sample);
            Data = JObject.Parse(File.ReadAllText(DataFile));
            Start();
        }

        /// <summary>
        /// Starts the stand-in on this stage's ports, also again after Stop.
        /// </summary>
        public void Start()
        {
            server = new MediaCenterServer();
            server.Start(DataFile, HttpPort, JsonPort);
        }

        public void Stop()
        {
            server.Stop();
        }

        /// <summary>
        /// Edits the data, then writes it back so the stand-in answers from it.
        /// </summary>
        public void Save(Action<JObject> edit)
        {
            edit(Data);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.WriteAllText(DataFile, Data.ToString());
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Makes the plug-in active against this stand-in and starts it; with listen, waits until
        /// it is connected.
        /// </summary>
        public xbmcMediaInterface Plugin(bool listen = true)
        {
            string root = NewFolder();
            plugin = new xbmcMediaInterface();
            plugin.setPluginConfigLocation(root);
            SetSetting(root, "active", "True");
            SetSetting(root, "httpport", HttpPort.ToString());
            SetSetting(root, "jsonport", JsonPort.ToString());
            plugin.loadSettings();
            plugin.InitInterface();
            if (listen)
            {
                plugin.startListening();
                Wait(() => plugin.getConnectedHostProperties().Result.Length > 1);
            }
            return plugin;
        }

        public void Dispose()
        {
            if (plugin != null)
            {
                plugin.stopListening();
            }
            Stop();
        }

        public static void SetSetting(string root, string name, string value)
        {
            string file = Path.Combine(root, "XBMC-KODI", "config.xml");
            XDocument config = XDocument.Load(file);
            config.Descendants("setting").First(s => (string)s.Element("settingname") == name).Element("settingdata").Value = value;
            config.Save(file);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "xbmc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            return Interlocked.Increment(ref lastPort);
        }

        /// <summary>
        /// Waits up to twenty seconds for a condition; fails the test when it never holds.
        /// </summary>
        public static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
