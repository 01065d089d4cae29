/*
 * Keeps a TCP connection to the media center's JSON-RPC port, where it sends its notifications
 * as a stream of JSON objects. A background thread connects, asks the HTTP server for the host's
 * name and version, reports the connection, and raises the playback events for Player.OnPlay and
 * Player.OnStop. When the connection fails or drops it reports that, waits and tries again.
 */
using MediaPlayerInterface;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XbmcMediaInterface
{
    /// <summary>
    /// Connection and notification side of the plugin. xbmcMediaInterface creates it in
    /// InitInterface, starts it in startListening and stops it in stopListening, or when a later
    /// InitInterface replaces it.
    /// </summary>
    public class XbmcNetworking
    {
        private IPAddress address;
        private int httpPort;
        private int jsonPort;
        private string username;
        private string password;
        private Thread networkThread;
        /// <summary>
        /// Connection that the background thread has open, so that stopListening can close it.
        /// </summary>
        private TcpClient currentClient;

        public event EventHandler xbmcConnectionStatusChanged;
        public event EventHandler xbmcPlaybackStarted;
        public event EventHandler xbmcPlaybackStopped;

        public XbmcNetworking(IPAddress address, int httpPort, int jsonPort, string username, string password)
        {
            this.address = address;
            this.httpPort = httpPort;
            this.jsonPort = jsonPort;
            this.username = username;
            this.password = password;
        }

        protected virtual void OnXbmcConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = xbmcConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnXbmcPlaybackStarted(EventArgs e)
        {
            EventHandler handler = xbmcPlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnXbmcPlaybackStopped(EventArgs e)
        {
            EventHandler handler = xbmcPlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Starts the background thread that connects and reads the notifications. It is a
        /// background thread, so it ends with the host process.
        /// </summary>
        public void startListening()
        {
            networkThread = new Thread(listenForNotifications);
            networkThread.Name = "XBMC Notification Thread";
            networkThread.IsBackground = true;
            networkThread.Start();
        }

        /// <summary>
        /// Ends the background thread: it closes the open connection, so that a read waiting on it
        /// ends, and the thread then stops without reporting the loss or trying again.
        /// </summary>
        public void stopListening()
        {
            lock (this)
            {
                networkThread = null;
                if (currentClient != null)
                {
                    currentClient.Close();
                }
            }
        }

        /// <summary>
        /// Asks the media center's HTTP server for its name and version, so that an object that was
        /// never started answers too. Gives "name major.minor", or "" when the server cannot be asked.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            try
            {
                XBMCRPC.Client client = new XBMCRPC.Client(address.ToString(), httpPort, username, password);
                XBMCRPC.Application.Property.Name[] names = { XBMCRPC.Application.Property.Name.name, XBMCRPC.Application.Property.Name.version };
                XBMCRPC.Application.Property.Value properties = client.Application.GetProperties(names).Result;
                return properties.name + " " + properties.version.major + "." + properties.version.minor;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Connects, reads notifications until the connection ends, and tries again five seconds
        /// after a failure. The lost connection is reported once, not on every failed attempt. It
        /// ends once stopListening or a later startListening has replaced this thread.
        /// </summary>
        private void listenForNotifications()
        {
            bool reportedDown = false;
            while (true)
            {
                try
                {
                    TcpClient tcpClient;
                    lock (this)
                    {
                        if (networkThread != Thread.CurrentThread)
                        {
                            return;
                        }
                        tcpClient = currentClient = new TcpClient();
                    }
                    using (tcpClient)
                    {
                        tcpClient.Connect(address, jsonPort);

                        string connectedHostProperties = getConnectedHostProperties().Result;
                        if (connectedHostProperties.Length == 0)
                        {
                            throw new IOException("the HTTP server did not tell the host's name and version");
                        }
                        reportedDown = false;
                        Console.WriteLine("Connected to " + connectedHostProperties);
                        OnXbmcConnectionStatusChanged(new connectionStatusEventArgs { connectedHostProperties = connectedHostProperties, isConnected = true });

                        JsonTextReader reader = new JsonTextReader(new StreamReader(tcpClient.GetStream()));
                        reader.SupportMultipleContent = true;
                        while (reader.Read())
                        {
                            JObject notification = JObject.Load(reader);
                            switch ((string)notification["method"])
                            {
                                case "Player.OnPlay":
                                    OnXbmcPlaybackStarted(EventArgs.Empty);
                                    break;
                                case "Player.OnStop":
                                    OnXbmcPlaybackStopped(EventArgs.Empty);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    Console.WriteLine("XBMC notification connection failed - " + x.Message);
                }

                if (networkThread != Thread.CurrentThread)
                {
                    return;
                }
                if (!reportedDown)
                {
                    reportedDown = true;
                    OnXbmcConnectionStatusChanged(new connectionStatusEventArgs { connectedHostProperties = "", isConnected = false });
                }
                Thread.Sleep(5000);
            }
        }
    }
}
