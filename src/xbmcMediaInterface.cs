/*
 * Connects the host display program to a networked media center through two objects: an RPC client
 * for queries, and an XbmcNetworking object for connection and playback notifications. The calls
 * must come in order: setPluginConfigLocation, then loadSettings, then InitInterface, then
 * startListening. Each step reads what the one before it set: the config folder, the static
 * connection settings in con, and the two client objects. getNowPlaying, getNowPlayingArtwork and
 * getPlayerProgress each query the active players, pick a library API from the reported version,
 * and turn the answer into a display object, images or a progress record. A background thread
 * polls playback status and raises PlaybackStarted or PlaybackStopped when it changes, and the
 * networking object's events are forwarded to the same host events. Most errors are written to the
 * console and swallowed, so callers usually get the last or an empty result instead of an
 * exception.
 */
using MediaPlayerInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using XBMCRPC;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Net;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Streams = XBMCRPC.Video.Streams;

namespace XbmcMediaInterface
{
    /// <summary>
    /// Implements the host's media player plugin contract. The fields below hold the connection
    /// objects, the last built display and the last seen playback state, and the public methods
    /// read and update them.
    /// </summary>
    public class xbmcMediaInterface : MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface
    {
        /// <summary>
        /// setPluginConfigLocation writes this XML unchanged as config.xml when that file does not
        /// exist yet. Its six setting names are exactly the ones loadSettings switches on, and its
        /// values match the constructor's defaults. Because active is False here, isActive reports
        /// false until the saved file is edited.
        /// </summary>
        string defaultconf = "<?xml version=\"1.0\"?>\r\n<settings>\r\n  <setting>\r\n   <settingorder>1</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>serveraddress</settingname>\r\n    <settingdescription>IP address of the XBMC Client</settingdescription>\r\n    <settingdata>127.0.0.1</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>0</settingorder>\r\n    <datatype>bool</datatype>\r\n    <settingname>active</settingname>\r\n    <settingdescription>Indicates whether this plugin should be active</settingdescription>\r\n    <settingdata>False</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>5</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>password</settingname>\r\n    <settingdescription>Password for the XBMC HTTP server (optional)</settingdescription>\r\n    <settingdata>xbmc</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>4</settingorder>\r\n    <datatype>string</datatype>\r\n    <settingname>username</settingname>\r\n    <settingdescription>Username for the XBMC HTTP server (optional)</settingdescription>\r\n    <settingdata>xbmc</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>3</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>jsonport</settingname>\r\n    <settingdescription>Network port the XBMC JSON RPC server is running on</settingdescription>\r\n    <settingdata>9090</settingdata>\r\n  </setting>\r\n  <setting>\r\n   <settingorder>2</settingorder>\r\n    <datatype>int</datatype>\r\n    <settingname>httpport</settingname>\r\n    <settingdescription>Network port the XBMC HTTP server is running on</settingdescription>\r\n    <settingdata>8080</settingdata>\r\n  </setting>\r\n</settings>";

        /// <summary>
        /// Background thread that runs listenForMediaPlayerNotifications. startListening creates it
        /// and stopListening aborts it, so it stays null until startListening has run.
        /// </summary>
        Thread listenThread;
        /// <summary>
        /// Last playback state the listener thread has seen. It is compared with a fresh poll on
        /// every pass so that the started and stopped events fire only on a change, not on every
        /// poll.
        /// </summary>
        playbackStatus playStatus;
        private bool listenForMediaPlayer;

        #region MediaPlayer public variables and events

        /// <summary>
        /// Set to false by the constructor and by InitInterface, and not set anywhere else in this
        /// class.
        /// </summary>
        public bool tcpConnected { get; internal set; }
        public class posterEventArgs : EventArgs {

            public posterEventArgs()
            {
            }
        }
        /// <summary>
        /// Carries the new playback state to PlaybackStarted and PlaybackStopped subscribers when
        /// the listener thread raises those events.
        /// </summary>
        public class playbackEventArgs : EventArgs
        {
            public playbackStatus status { get; set; }
            public playbackEventArgs()
            {

            }
        }

        #endregion

        /// <summary>
        /// Created by InitInterface from the parsed server address. It supplies host properties,
        /// connection status and playback events, and startListening needs it to exist.
        /// </summary>
        XbmcNetworking xbmcNetworking;
        /// <summary>
        /// Filled from the "active" setting by loadSettings and reported by isActive.
        /// </summary>
        private bool active;

        #region MediaPlayer private and public members

        /// <summary>
        /// Most recently built display object. getNowPlaying returns it unchanged when nothing new
        /// is playing or when an error is caught, so callers get the last good result.
        /// </summary>
        private PosterDisplayObject display = new PosterDisplayObject();
        /// <summary>
        /// Key for the media shown in display, normally the playing file path. A new display object
        /// is built only when the key for the current item differs from it.
        /// </summary>
        private String currentlyplaying;
        /// <summary>
        /// JSON-RPC client built by InitInterface from con. Every query in this class goes through
        /// it, blocking on .Result in the synchronous methods.
        /// </summary>
        XBMCRPC.Client xbmcRPCclient;
        /// <summary>
        /// Filled by loadSettings and handed to the host by getSettings.
        /// </summary>
        MediaPlayerSettings pluginSettings = new MediaPlayerSettings();
        /// <summary>
        /// Static, so every instance of this class and the static ArtworkUri read and write the
        /// same connection settings, and constructing any instance resets them to the defaults.
        /// </summary>
        public static xbmcConnectionSettings con { get; set; }
        /// <summary>
        /// Plugin folder under the host's config root, set by setPluginConfigLocation. loadSettings
        /// passes it to the settings reader, so it must be set first.
        /// </summary>
        private string ConfigRootLocation;

        /// <summary>
        /// Plain holder for the values read from config.xml. httpPort is used for the RPC client
        /// and for artwork downloads, while jsonPort is passed only to XbmcNetworking.
        /// </summary>
        public class xbmcConnectionSettings
        {
            public string ServerAddress { get; set; }
            public int httpPort { get; set; }
            public int jsonPort { get; set; }
            public string xbmcusername { get; set; }
            public string xbmcpassword { get; set; }
        }

        /// <summary>
        /// Sets defaults equal to those in defaultconf, so the plugin has usable values before
        /// loadSettings runs. No connection is opened until InitInterface is called.
        /// </summary>
        public xbmcMediaInterface()
        {
            #region MediaPlayer Initialisation
            // Replaces the shared static instance, so settings already loaded by another instance
            // are lost.
            con = new xbmcConnectionSettings();
            con.ServerAddress = "127.0.0.1";
            con.jsonPort = 9090;
            con.httpPort = 8080;
            con.xbmcusername = "xbmc";
            con.xbmcpassword = "xbmc";
            playStatus = playbackStatus.Stopped;
            tcpConnected = false;
            #endregion
        }
        #endregion
        #region MediaPlayer Initialisation Methods

        public event EventHandler mediaPlayerCommandRecieved;
        /// <summary>
        /// Copies the delegate to a local before the null test, so a subscriber removed on another
        /// thread between the test and the call cannot cause a call through a null delegate. The
        /// other On methods below use the same pattern.
        /// </summary>
        protected virtual void OnMediaPlayerCommandRecieved(EventArgs e)
        {
            EventHandler handler = mediaPlayerCommandRecieved;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        public event EventHandler PlaybackStarted;
        /// <summary>
        /// Raised from two places with different arguments. The networking handler passes null,
        /// while the listener thread passes a playbackEventArgs with status Playing, so subscribers
        /// must accept a null e.
        /// </summary>
        protected virtual void OnPlaybackStarted(EventArgs e)
        {
            EventHandler handler = PlaybackStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler PlaybackStopped;
        /// <summary>
        /// Raised from three places. The networking handler passes null, the listener thread passes
        /// a playbackEventArgs with status Stopped, and getNowPlayingArtwork passes a plain
        /// EventArgs whenever it finds no active player.
        /// </summary>
        protected virtual void OnPlaybackStopped(EventArgs e)
        {
            EventHandler handler = PlaybackStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler ProgressUpdated;
        protected virtual void OnProgressUpdated(EventArgs e)
        {
            EventHandler handler = ProgressUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTheaterInfo;
        protected virtual void OnShowTheaterInfo(EventArgs e)
        {
            EventHandler handler = showTheaterInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler showTrailer;
        protected virtual void OnShowTrailer(EventArgs e)
        {
            EventHandler handler = showTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler hideTrailer;
        protected virtual void OnHideTrailer(EventArgs e)
        {
            EventHandler handler = hideTrailer;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler mediaPlayerConnectionStatusChanged;
        /// <summary>
        /// Receives the connectionStatusEventArgs forwarded from the networking object, so
        /// subscribers can cast e to read the host properties and the connected flag.
        /// </summary>
        protected virtual void OnMediaPlayerConnectionStatusChanged(EventArgs e)
        {
            EventHandler handler = mediaPlayerConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Builds a fresh RPC client and networking object from the current con values and
        /// subscribes to the networking events. getPlaybackStatus calls it again after any polling
        /// error, so it also serves as a reconnect: the earlier networking object is unsubscribed and
        /// stopped, and the new one listens in its place while the plugin is listening. It returns
        /// false when setup throws, for example on a server address that is no IP address.
        /// </summary>
        public bool InitInterface()
        {
            try
            {
                // Resets the cached state so the listener thread treats the next Playing poll as a
                // new start.
                playStatus = playbackStatus.Stopped;
                

                // The client is created before the address is parsed. If parsing fails below, the
                // new client is already in place while xbmcNetworking keeps its previous value, or
                // stays null on a first call.
                xbmcRPCclient = new XBMCRPC.Client(con.ServerAddress, con.httpPort, con.xbmcusername, con.xbmcpassword);

                xbmcRPCclient.logtoconsole = true;
                xbmcRPCclient.logtofile = true;

                // IPAddress.Parse accepts only a literal IPv4 or IPv6 address. A host name in the
                // serveraddress setting throws here, and the catch returns false.
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(con.ServerAddress);

                // Each call creates a new networking object and subscribes to it. The lock keeps
                // stopListening from running between the test of listenForMediaPlayer and the start.
                lock (this)
                {
                    if (xbmcNetworking != null)
                    {
                        xbmcNetworking.xbmcConnectionStatusChanged -= xbmcNetworking_xbmcConnectionStatusChanged;
                        xbmcNetworking.xbmcPlaybackStarted -= xbmcNetworking_xbmcPlaybackStarted;
                        xbmcNetworking.xbmcPlaybackStopped -= xbmcNetworking_xbmcPlaybackStopped;
                        xbmcNetworking.stopListening();
                    }
                    xbmcNetworking = new XbmcNetworking(ip, con.httpPort, con.jsonPort, con.xbmcusername, con.xbmcpassword);
                    xbmcNetworking.xbmcConnectionStatusChanged += xbmcNetworking_xbmcConnectionStatusChanged;
                    xbmcNetworking.xbmcPlaybackStarted += xbmcNetworking_xbmcPlaybackStarted;
                    xbmcNetworking.xbmcPlaybackStopped += xbmcNetworking_xbmcPlaybackStopped;
                    if (listenForMediaPlayer)
                    {
                        xbmcNetworking.startListening();
                    }
                }

                tcpConnected = false;
            }
            catch (Exception x)
            {
                Console.WriteLine("Failed to initialise the XBMC interface - " + x.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forwards the networking object's stop notification to the host with null arguments.
        /// </summary>
        private void xbmcNetworking_xbmcPlaybackStopped(object sender, EventArgs e)
        {
            Console.WriteLine("XBMC Playback has stopped.");
            OnPlaybackStopped(null);
        }

        /// <summary>
        /// Forwards the networking object's start notification to the host with null arguments.
        /// </summary>
        private void xbmcNetworking_xbmcPlaybackStarted(object sender, EventArgs e)
        {
            Console.WriteLine("XBMC Playback has started.");
            OnPlaybackStarted(null);
        }

        /// <summary>
        /// If e is not a connectionStatusEventArgs, the as cast yields null, and the log line below
        /// throws when it reads from it. The catch then logs the error, so the host is not notified
        /// for that event.
        /// </summary>
        private void xbmcNetworking_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                connectionStatusEventArgs xbmcevent = e as connectionStatusEventArgs;
                Console.WriteLine("Connection Status has changed: " + xbmcevent.connectedHostProperties + " : " + xbmcevent.isConnected);
                OnMediaPlayerConnectionStatusChanged(xbmcevent);
            }
            catch (Exception x)
            {
                Console.WriteLine("Error showing connection status " + x.Message);
            }
        }

        /// <summary>
        /// Finds the active players and, for each one, builds a display object from library
        /// details. When the library lookup fails, it falls back to the player's info labels
        /// instead. It returns the field display, which is replaced only when the item key differs
        /// from currentlyplaying, so repeated polls of the same file can reuse the existing object.
        /// Every failure is logged and the last display is returned.
        /// </summary>
        public PosterDisplayObject getNowPlaying()
        {
            try
            {
                int count  = 0;
                bool usingJsonRPC = true;

                if (usingJsonRPC)
                {
                    xbmcRPCclient.retryCount = 5;
                    // Blocks on the RPC call. A failure here is caught by the outermost catch, and
                    // the previous display is returned.
                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] activeplayers = xbmcRPCclient.Player.GetActivePlayers().Result;
                    count = 0; //we need to count number of players manually.  Due to a recent JSON API change the below does not calculate the result.
                    try
                    {
                        // If the response array is null, the length read throws and count stays 0.
                        // The method then skips straight to returning the previous display.
                        count = activeplayers.Length;
                        Console.WriteLine("found active xbmc players: " + count);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("found active xbmc players: " + count);

                    }
                    if (count > 0)
                    {
                        XBMCRPC.Application.Property.Name[] names = { XBMCRPC.Application.Property.Name.version, XBMCRPC.Application.Property.Name.name };
                        XBMCRPC.Application.Property.Value results = xbmcRPCclient.Application.GetProperties(names).Result;
                        // Builds a "major.minor" string that the branches below test with
                        // Contains. For example, major 14 and minor 2 give "14.2", which matches
                        // the "14." test.
                        string Version = results.version.major + "." + results.version.minor;
                        Console.WriteLine ("XBMC Version is: " + Version);
                        // Walks every active player. Each branch ends in continue or falls through
                        // to the next index, so a later player can overwrite the display built for
                        // an earlier one.
                        for (int i = 0; i < count; i++)
                        {

                            int itemid = 0;
                            XBMCRPC.List.Item.typeEnum type = XBMCRPC.List.Item.typeEnum.unknown;
                            XBMCRPC.Methods.Player.GetItemResponse itemresponse;
                            try
                            {
                                // Gets the library id and item type of what this player is
                                // playing. itemid stays 0 and type stays unknown unless this call
                                // succeeds.
                                itemresponse = xbmcRPCclient.Player.GetItem(activeplayers[i].playerid).Result;
                                itemid = itemresponse.item.id;
                                type = itemresponse.item.type;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error in xbmcRPCclient.Player.getItem - "+ex.Message);
                                // A failed item lookup leaves the whole player loop, not just this
                                // player, so any later players are not examined on this poll.
                                break;
                            }
                            // video player info
                            if (activeplayers[i].type == XBMCRPC.Player.Type.video)
                            {
                                List<string> videoInfo = new List<string>();
                                videoInfo.Add("VideoPlayer.VideoResolution");
                                videoInfo.Add("VideoPlayer.VideoAspect");
                                videoInfo.Add("VideoPlayer.mpaa");
                                videoInfo.Add("VideoPlayer.Studio");
                                videoInfo.Add("VideoPlayer.Title");
                                videoInfo.Add("VideoPlayer.Tagline");
                                videoInfo.Add("VideoPlayer.AudioChannels");
                                videoInfo.Add("VideoPlayer.AudioCodec");
                                videoInfo.Add("VideoPlayer.VideoCodec");
                                videoInfo.Add("Player.Filenameandpath");

                                // Requests the labels in one call and reads each one by key from
                                // the returned JObject. A label missing from the reply casts to a
                                // null string rather than throwing.
                                JObject result = xbmcRPCclient.XBMC.GetInfoLabels(videoInfo.ToArray()).Result;

                                // Only a positive library id of type movie goes to the library
                                // lookup. Other positive-id types fall to the episode test or to
                                // the label-only branch.
                                if (itemid > 0 && type == XBMCRPC.List.Item.typeEnum.movie)
                                {
                                    try
                                    {
                                        // Versions 12 through 17 use the Video12 field set and
                                        // method. Anything else, for example "11.0", uses the
                                        // older VideoLibrary API below.
                                        if (Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14.") || Version.Contains("15.") || Version.Contains("16.") || Version.Contains("17."))
                                        {
                                            XBMCRPC.Video12.Fields.Movie fields = new XBMCRPC.Video12.Fields.Movie();
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.imdbnumber);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.mpaa);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.genre);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.title);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.tagline);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.streamdetails);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.trailer);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.file);
                                            fields.Add(XBMCRPC.Video12.Fields.MovieItem12.studio);

                                            // Pre-built so that a failed call below leaves an
                                            // object in place. If the code after this then throws,
                                            // control goes to the label fallback in the outer
                                            // catch.
                                            XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse response = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                            try
                                            {
                                                response = xbmcRPCclient.VideoLibrary12.GetMovieDetails(itemid, fields).Result;
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", itemid));
                                            }

                                            response.moviedetails.streamdetails.video[0].aspect = 0.0; //set stream aspect ratio (like region code in disc rip) to zero

                                            try
                                            {
                                                response.moviedetails.streamdetails.video[0].aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            response.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                // A resolution label such as "1080" gives a height
                                                // of 1080. A non-numeric label such as "4K" throws,
                                                // which is logged, and the height stays 0.
                                                response.moviedetails.streamdetails.video[0].height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }

                                                if (currentlyplaying != response.moviedetails.file)
                                                {
                                                    currentlyplaying = response.moviedetails.file;
                                                    // The finished details go to the builder, and the
                                                    // file path is stamped on the result so the display
                                                    // carries the same key as currentlyplaying.
                                                    display = pdoBuilder.BuildPdo(response.moviedetails,true);
                                                    display.filename = currentlyplaying;
                                                }

                                            }
                                        else
                                        {
                                            // Same request with the older field and method types.
                                            // Here the details call has no inner try, so any
                                            // failure goes straight to the label fallback.
                                            XBMCRPC.Video.Fields.Movie fields = new XBMCRPC.Video.Fields.Movie();

                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.imdbnumber);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.mpaa);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.genre);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.title);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.thumbnail);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.fanart);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.tagline);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.streamdetails);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.trailer);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.file);
                                            fields.Add(XBMCRPC.Video.Fields.MovieItem.studio);

                                            XBMCRPC.Methods.VideoLibrary.GetMovieDetailsResponse response = xbmcRPCclient.VideoLibrary.GetMovieDetails(itemid, fields).Result;

                                            response.moviedetails.streamdetails.video[0].aspect = 0.0; //set stream aspect ratio (like region code in disc rip) to zero

                                            try
                                            {
                                                response.moviedetails.streamdetails.video[0].aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            response.moviedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                response.moviedetails.streamdetails.video[0].height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);

                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }

                                        if (currentlyplaying != response.moviedetails.file)
                                        {
                                            currentlyplaying = response.moviedetails.file;
                                            display = pdoBuilder.BuildPdo(response.moviedetails,true);
                                            display.filename = currentlyplaying;
                                        }
                                        }
                                     // Skips the fallback and moves on to the next active player.
                                     continue;     
                                    }
                             
                                    catch (Exception ex)
                                    {

                                        // Runs when anything in the movie lookup throws. It builds
                                        // a movie details object from the info labels alone,
                                        // leaving the number, runtime and trailer empty and the
                                        // year at 0, so a display can still be built for media the
                                        // library cannot describe.
                                        try
                                        {
                                            Console.WriteLine("Failed to get media info from xbmc Library. " + ex.Message);
                                            XBMCRPC.Video.Details.Movie updateDisplay = new XBMCRPC.Video.Details.Movie();
                                            updateDisplay.title = (string)result["VideoPlayer.Title"];
                                            updateDisplay.mpaa = (string)result["VideoPlayer.mpaa"];
                                            updateDisplay.tagline = (string)result["VideoPlayer.Tagline"];
                                            updateDisplay.studio = (string)result["VideoPlayer.Studio"];
                                            updateDisplay.file = (string)result["Player.Filenameandpath"];
                                            updateDisplay.imdbnumber = "";
                                            updateDisplay.runtime = "";
                                            updateDisplay.trailer = "";
                                            updateDisplay.year = 0;
                                            // Wraps single audio and video entries in one-element
                                            // arrays, shaped like library stream details, so the
                                            // same builder can take either source.
                                            Streams streams = new Streams();
                                            Streams.audioItem audioItem = new Streams.audioItem();
                                            Streams.videoItem videoItem = new Streams.videoItem();

                                            videoItem.aspect = 0.0;
                                            try
                                            {
                                                videoItem.aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception x)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoAspect " + x.Message);
                                            }
                                            videoItem.height = 0;
                                            try
                                            {
                                                videoItem.height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception x)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoResolution " + x.Message);
                                            }
                                            videoItem.codec = (string)result["VideoPlayer.VideoCodec"];
                                            audioItem.channels = 0;
                                            try
                                            {
                                                audioItem.channels = System.Convert.ToInt32((string)result["VideoPlayer.AudioChannels"]);
                                            }
                                            catch (Exception x)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.AudioChannels " + x.Message);
                                            }
                                            audioItem.codec = (string)result["VideoPlayer.AudioCodec"];
                                            streams.audio = new Streams.audioItem[1];
                                            streams.video = new Streams.videoItem[1];
                                            streams.video[0] = videoItem;
                                            streams.audio[0] = audioItem;
                                            updateDisplay.streamdetails = streams;

                                            // Uses the file path label as the key, so once this
                                            // file has been shown, later polls keep the existing
                                            // display.
                                            if (currentlyplaying != updateDisplay.file)
                                            {
                                                currentlyplaying = updateDisplay.file;
                                                display = pdoBuilder.BuildPdo(updateDisplay,true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                        catch (Exception xx)
                                        {
                                            Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + xx.Message);
                                        }
                                        // Moves on to the next player whether or not the fallback
                                        // succeeded.
                                        continue;
                                    }
                                }
                                else if (itemid > 0 && type == XBMCRPC.List.Item.typeEnum.episode)
                                {
                                    // Episodes use a narrower version test than movies: only 12
                                    // and 13 use Video12 with an explicit field list. 14 and
                                    // later, and anything older, use the older API with every
                                    // episode field.
                                    try
                                    {
                                        if (Version.Contains("12.") || Version.Contains("13."))
                                        {
                                            XBMCRPC.Video12.Fields.Episode fields = new XBMCRPC.Video12.Fields.Episode();
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.originaltitle);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.rating);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.title);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.file);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.streamdetails);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.episode);
                                            fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.showtitle);

                                            // Has no inner try, so a failed call jumps straight to
                                            // the label fallback below.
                                            XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse response = xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(itemid, fields).Result;
                                            // Same aspect and height override as for movies: reset
                                            // to 0, then set from the player labels.
                                            response.episodedetails.streamdetails.video[0].aspect = 0.0; //set stream aspect ratio (like region code in disc rip) to zero

                                            try
                                            {
                                                response.episodedetails.streamdetails.video[0].aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoAspect " + ex.Message);
                                            }
                                            response.episodedetails.streamdetails.video[0].height = 0;
                                            try
                                            {
                                                response.episodedetails.streamdetails.video[0].height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Error getting VideoPlayer.VideoResolution " + ex.Message);
                                            }

                                            // Compares the stored key with the episode's file path
                                            // and rebuilds only when they differ.
                                            if (currentlyplaying != response.episodedetails.file)
                                            {
                                                currentlyplaying = response.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(response.episodedetails,true);
                                                display.filename = currentlyplaying;
                                            }
                                        }
                                        else
                                        {
                                            // AllFields asks for every episode field, since no
                                            // explicit list is kept for these versions.
                                            XBMCRPC.Methods.VideoLibrary.GetEpisodeDetailsResponse response = xbmcRPCclient.VideoLibrary.GetEpisodeDetails(itemid, XBMCRPC.Video.Fields.Episode.AllFields()).Result;
                                            if (currentlyplaying != response.episodedetails.file)
                                            {
                                                currentlyplaying = response.episodedetails.file;
                                                display = pdoBuilder.BuildPdo(response.episodedetails,true);
                                                display.filename = currentlyplaying;
                                            }

                                        }
                                        // Skips the fallback and moves on to the next player.
                                        continue;
                                        }
                                        catch (Exception ex)
                                        {

                                            // Label-only fallback for episodes. It reuses the
                                            // movie details type because that is the shape used by
                                            // every label-built display in this method.
                                            try
                                            {
                                                Console.WriteLine("Failed to get media info from xbmc Library. " + ex.Message);
                                                XBMCRPC.Video.Details.Movie updateDisplay = new XBMCRPC.Video.Details.Movie();
                                                updateDisplay.title = (string)result["VideoPlayer.Title"];
                                                updateDisplay.mpaa = (string)result["VideoPlayer.mpaa"];
                                                updateDisplay.tagline = (string)result["VideoPlayer.Tagline"];
                                                updateDisplay.studio = (string)result["VideoPlayer.Studio"];
                                                updateDisplay.file = (string)result["Player.Filenameandpath"];
                                                updateDisplay.imdbnumber = "";
                                                updateDisplay.runtime = "";
                                                updateDisplay.trailer = "";
                                                updateDisplay.year = 0;
                                                Streams streams = new Streams();
                                                Streams.audioItem audioItem = new Streams.audioItem();
                                                Streams.videoItem videoItem = new Streams.videoItem();

                                                videoItem.aspect = 0.0;
                                                try
                                                {
                                                    videoItem.aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                                }
                                                catch (Exception x)
                                                {
                                                    Console.WriteLine("Error getting VideoPlayer.VideoAspect " + x.Message);
                                                }
                                                videoItem.height = 0;
                                                try
                                                {
                                                    videoItem.height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);
                                                }
                                                catch (Exception x)
                                                {
                                                    Console.WriteLine("Error getting VideoPlayer.VideoResolution" + x.Message);
                                                }
                                                videoItem.codec = (string)result["VideoPlayer.VideoCodec"];
                                                audioItem.channels = 0;
                                                try
                                                {
                                                    audioItem.channels = System.Convert.ToInt32((string)result["VideoPlayer.AudioChannels"]);
                                                }
                                                catch (Exception x)
                                                {
                                                    Console.WriteLine("Error getting VideoPlayer.AudioChannels " + x.Message);
                                                }
                                                audioItem.codec = (string)result["VideoPlayer.AudioCodec"];
                                                streams.audio = new Streams.audioItem[1];
                                                streams.video = new Streams.videoItem[1];
                                                streams.video[0] = videoItem;
                                                streams.audio[0] = audioItem;
                                                updateDisplay.streamdetails = streams;

                                                // Live or non-library streams can report no path.
                                                // Using the title as the key then keeps the
                                                // comparison below working, so the same title is not
                                                // rebuilt on every poll.
                                                if (updateDisplay.file == null)
                                                {
                                                    updateDisplay.file = updateDisplay.title;
                                                }
                                                if (currentlyplaying != updateDisplay.file)
                                                {
                                                    currentlyplaying = updateDisplay.file;
                                                    display = pdoBuilder.BuildPdo(updateDisplay,true);
                                                    display.filename = currentlyplaying;
                                                }
                                            }
                                            catch (Exception xx)
                                            {
                                                Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + xx.Message);
                                            }
                                            // Moves on to the next player whether or not the
                                            // fallback succeeded.
                                            continue;
                                        }
                                    }
                                else
                                {
                                    // Reached when the video item has no positive library id or is
                                    // neither a movie nor an episode. The display comes only from
                                    // the info labels.
                                    try
                                    {
                                        Console.WriteLine("Could not determine the playing media.");
                                        XBMCRPC.Video.Details.Movie updateDisplay = new XBMCRPC.Video.Details.Movie();
                                        updateDisplay.title = (string)result["VideoPlayer.Title"];
                                        updateDisplay.mpaa = (string)result["VideoPlayer.mpaa"];
                                        updateDisplay.tagline = (string)result["VideoPlayer.Tagline"];
                                        updateDisplay.file = (string)result["Player.Filenameandpath"];
                                        updateDisplay.studio = (string)result["VideoPlayer.Studio"];
                                        updateDisplay.imdbnumber = "";
                                        updateDisplay.runtime = "";
                                        updateDisplay.trailer = "";
                                        updateDisplay.year = 0;
                                        Streams streams = new Streams();
                                        Streams.audioItem audioItem = new Streams.audioItem();
                                        Streams.videoItem videoItem = new Streams.videoItem();
                                        audioItem.codec = (string)result["VideoPlayer.AudioCodec"];
                                        videoItem.aspect = 0.0;
                                        try
                                        {
                                            videoItem.aspect = System.Convert.ToDouble((string)result["VideoPlayer.VideoAspect"]);
                                        }
                                    catch (Exception x)
                                        {
                                            Console.WriteLine("Error getting VideoPlayer.VideoAspect " + x.Message);
                                        }
                                        videoItem.height = 0;
                                        try
                                        {
                                            videoItem.height = System.Convert.ToInt32((string)result["VideoPlayer.VideoResolution"]);
                                        }
                                        catch (Exception x)
                                        {
                                            Console.WriteLine("Error getting VideoPlayer.VideoResolution" + x.Message);
                                        }
                                        videoItem.codec = (string)result["VideoPlayer.VideoCodec"];
                                        audioItem.channels = 0;
                                        try
                                        {
                                            audioItem.channels = System.Convert.ToInt32((string)result["VideoPlayer.AudioChannels"]);
                                        }
                                        catch (Exception x)
                                        {
                                            Console.WriteLine("Error getting VideoPlayer.AudioChannels " + x.Message);
                                        }
                                        streams.audio = new Streams.audioItem[1];
                                        streams.video = new Streams.videoItem[1];
                                        streams.video[0] = videoItem;
                                        streams.audio[0] = audioItem;
                                        updateDisplay.streamdetails = streams;

                                        // Same null-path rule as the episode fallback: the title
                                        // becomes the key when no file path is reported.
                                        if (updateDisplay.file == null)
                                        {
                                            updateDisplay.file = updateDisplay.title;
                                        }
                                        if (currentlyplaying != updateDisplay.file)
                                        {
                                            currentlyplaying = updateDisplay.file;
                                            display = pdoBuilder.BuildPdo(updateDisplay, true);
                                            display.filename = currentlyplaying;
                                        }
                                    }
                                    catch (Exception xx)
                                    {
                                        Console.WriteLine("Error updating media info from xbmc PlayerInfo - " + xx.Message);
                                    }
                                    // Moves on to the next player.
                                    continue;
                                }
                            }
                            // music player info
                            else if (activeplayers[i].type == XBMCRPC.Player.Type.audio)
                            {

                                // Audio asks only for channel, codec and path labels. Song details
                                // come from the library by item id, and the path label is the key.
                                List<string> audioInfo = new List<string>();
                                audioInfo.Add("AudioPlayer.AudioChannels");
                                audioInfo.Add("AudioPlayer.AudioCodec");
                                audioInfo.Add("Player.Filenameandpath");

                                JObject result = xbmcRPCclient.XBMC.GetInfoLabels(audioInfo.ToArray()).Result;

                                // Songs need a library id. Without one, the else branch only logs,
                                // and the previous display stays in place.
                                if (itemid > 0)
                                {
                                    // Versions 12 to 14 use AudioLibrary12. Others, for example
                                    // "17.6", use the older AudioLibrary. Both request every song
                                    // field.
                                    if (Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14."))
                                    {
                                        XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse response = xbmcRPCclient.AudioLibrary12.GetSongDetails(itemid, XBMCRPC.Audio12.Fields.Song.AllFields()).Result;
                                        // The key comes from the player's path label, not from the
                                        // song details. For example, polling the same track twice
                                        // gives the same path, so the second poll keeps the
                                        // existing display.
                                        string fullfilename = (string)result["Player.Filenameandpath"];
                                        if (currentlyplaying != fullfilename)
                                        {
                                            currentlyplaying = fullfilename;
                                            display = pdoBuilder.BuildPdo(response.songdetails,true);
                                            display.filename = currentlyplaying;
                                        }

                                    }
                                    else
                                    {

                                        // Unlike the video branches, a failure here has no local
                                        // catch. It ends the whole poll through the outermost
                                        // catch, and the previous display is returned.
                                        XBMCRPC.Methods.AudioLibrary.GetSongDetailsResponse response = xbmcRPCclient.AudioLibrary.GetSongDetails(itemid, XBMCRPC.Audio.Fields.Song.AllFields()).Result;
                                        string fullfilename = (string)result["Player.Filenameandpath"];
                                        if (currentlyplaying != fullfilename)
                                        {
                                            currentlyplaying = fullfilename;
                                            display = pdoBuilder.BuildPdo(response.songdetails,true);
                                            display.filename = currentlyplaying;
                                        }
                                    }
                                }
                                else
                                {
                                    // Nothing is built for unidentified audio. Only a console
                                    // message records the case.
                                    try
                                    {
                                        Console.WriteLine("Could not determine the playing media.");
                                    }
                                    catch (Exception xx)
                                    {
                                        Console.WriteLine("Unable to update display from theater info and start Runtimer after xbmc audio display - " + xx.Message);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception xd)
            {
                // Any error that escapes the branches above ends the poll for all remaining
                // players, and the previous display is returned.
                Console.WriteLine("Error updating media information from XBMC - " + xd.Message);
            }
            return display;
        }
        #endregion

        #region MediaPlayer Poll Methods

        /// <summary>
        /// Returns the networking object's description of the connected host. getPlaybackStatus
        /// treats a result longer than one character as connected.
        /// </summary>
        public async Task<string> getConnectedHostProperties()
        {
            string connectedHostProperties = "";
            try
            {
                    // This value is kept if the networking call below throws, for example when
                    // InitInterface has not set xbmcNetworking. A failed call therefore still
                    // returns "XBMC", which is longer than one character.
                    connectedHostProperties = "XBMC";
                    connectedHostProperties = xbmcNetworking.getConnectedHostProperties().Result;
            }
            catch
            {
            }
            return connectedHostProperties;
        }

        /// <summary>
        /// Starts the networking object's own listener, then the polling thread. Call it only after
        /// InitInterface: the networking start is outside the try, so a null xbmcNetworking throws
        /// to the caller. The lock keeps a reconnect from replacing the networking object meanwhile.
        /// </summary>
        public void startListening()
        {
            lock (this)
            {
                xbmcNetworking.startListening();
                listenForMediaPlayer = true;
            }
            try
            {
                // Runs the polling loop on a named thread, which makes it easy to tell apart in a
                // debugger.
                listenThread = new Thread(listenForMediaPlayerNotifications);
                listenThread.Name = "Listen Thread";
                listenThread.Start();
            }
            catch
            {
                Console.WriteLine("Failed to Start listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Stops the networking object's listener, so that a later startListening does not leave
        /// two of them raising the same events, and the polling thread with Thread.Abort, which
        /// raises ThreadAbortException inside the loop. If startListening never ran, listenThread
        /// is null, and the error is logged instead.
        /// </summary>
        public void stopListening()
        {
            try
            {
                lock (this)
                {
                    listenForMediaPlayer = false;
                    xbmcNetworking.stopListening();
                }
                listenThread.Abort();
            }
            catch
            {
                Console.WriteLine("Failed to Stop listening for xbmc Notifications");
            }
        }

        /// <summary>
        /// Polls playback status without pause and raises PlaybackStarted or PlaybackStopped only
        /// when the result differs from playStatus. The loop runs while listenForMediaPlayer is
        /// true, so it ends after stopListening clears it even if the thread's abort is lost.
        /// </summary>
        private async void listenForMediaPlayerNotifications()
        {
            playbackEventArgs eventArgToSend, eventArgToSend2;
            bool wasConnected = true;
            // Starting from Stopped means the first Playing poll raises PlaybackStarted, even if
            // playback began before listening started.
            playStatus = playbackStatus.Stopped;

            while (listenForMediaPlayer)
            {
                try
                {
                    // Polls once here, and if the state is not a new Playing, polls again in the
                    // else branch. A change is seen on whichever poll reports it.
                    if (playStatus != playbackStatus.Playing && getPlaybackStatus() == playbackStatus.Playing)
                    {
                        playStatus = playbackStatus.Playing;
                        eventArgToSend = new playbackEventArgs();
                        eventArgToSend.status = playbackStatus.Playing;
                        OnPlaybackStarted(eventArgToSend);
                    }
                    else if (playStatus != playbackStatus.Stopped && getPlaybackStatus() == playbackStatus.Stopped)
                    {
                        // Updates the cached state before raising the event, so a subscriber that
                        // polls again sees the new state.
                        playStatus = playbackStatus.Stopped;
                        eventArgToSend2 = new playbackEventArgs();
                        eventArgToSend2.status = playbackStatus.Stopped;
                        OnPlaybackStopped(eventArgToSend2);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Reports Playing when the host responds and at least one player is active, and Stopped
        /// otherwise. Any exception logs a message and rebuilds both clients through InitInterface,
        /// so the next poll uses fresh connections. Stopped is returned for that poll.
        /// </summary>
        public playbackStatus getPlaybackStatus()
        {
            playbackStatus pstatus = playbackStatus.Stopped;
            try
            {
                // Skips the player query when the host description is empty or one character long.
                // The result then stays Stopped.
                if (getConnectedHostProperties().Result.Length > 1)
                { 
                int count = 0;
                xbmcRPCclient.retryCount = 5;
                // Same manual count as in getNowPlaying: a null response leaves count at 0 and the
                // status at Stopped.
                XBMCRPC.Methods.Player.GetActivePlayersResponse[] activeplayers = xbmcRPCclient.Player.GetActivePlayers().Result;
                count = 0; //we need to count number of players manually.  Due to a recent JSON API change the below does not calculate the result.
                try
                {
                    count = activeplayers.Length;
                }
                catch (Exception)
                {

                }
                if (count > 0)
                {
                    pstatus = playbackStatus.Playing;
                }
                }
            }
            catch {
                Console.WriteLine("error getting status, reconnecting");
                InitInterface();
            }
            return pstatus;
        }

        #endregion


        public string getPosterDisplayObjectinfo(string ItemId, string UserId)
        {
         

            string json = "";

            return json;
        }

        #region MediaPlayer Progress Update Methods


        /// <summary>
        /// Reads the elapsed time, total time, finish time and file path from the player labels. It
        /// returns the elapsed share as a percentage, the finish time as given, and the start time
        /// worked out as now minus elapsed. Any failure returns zero progress and empty start and
        /// finish times.
        /// </summary>
        public async Task<playerProgress> getPlayerProgress()
        {
            playerProgress result = new playerProgress(0, "", "", "", "");
            List<string> videoInfo = new List<string>();
            videoInfo.Add("Player.Time");
            videoInfo.Add("Player.Duration");
            videoInfo.Add("Player.TimeRemaining");
            videoInfo.Add("Player.FinishTime");
            videoInfo.Add("Player.Filenameandpath");

            try
            {
                // The only awaited call in this class. The other methods block on .Result instead.
                JObject timeresult = await xbmcRPCclient.XBMC.GetInfoLabels(videoInfo.ToArray());

                TimeSpan totalTime = new TimeSpan();
                // The length of Player.Time selects the format for both values. For example, a
                // time of 01:30 with a duration of 03:00 gives length 5, so both are parsed as
                // minutes and seconds, 3 minutes and 1.5 minutes.
                switch (((string)timeresult["Player.Time"]).Length)
                {
                    case 5: totalTime = TimeSpan.ParseExact((string)timeresult["Player.Duration"], @"mm\:ss", CultureInfo.InvariantCulture); break;
                    case 8: totalTime = TimeSpan.ParseExact((string)timeresult["Player.Duration"], @"hh\:mm\:ss", CultureInfo.InvariantCulture); break;
                    // A length of 11, or any length other than 5 or 8, leaves the value at zero.
                    case 11: break;
                }

                TimeSpan currentTime = new TimeSpan();
                switch (((string)timeresult["Player.Time"]).Length)
                {
                    case 5: currentTime = TimeSpan.ParseExact((string)timeresult["Player.Time"], @"mm\:ss", CultureInfo.InvariantCulture); break;
                    case 8: currentTime = TimeSpan.ParseExact((string)timeresult["Player.Time"], @"hh\:mm\:ss", CultureInfo.InvariantCulture); break;
                    case 11: break;
                }

                // For example, 00:45:00 of 01:30:00 gives 45/90 × 100 = 50. When both values stay
                // zero, 0/0 gives NaN, and a nonzero time over a zero duration gives positive
                // infinity. Neither case throws.
                result.progress = Convert.ToDouble(currentTime.Ticks) / Convert.ToDouble(totalTime.Ticks) * 100d;

                DateTime value = DateTime.Now;
                // startTime is now minus elapsed, the time playback began. For example, at 21:10
                // with 00:45:00 elapsed it gives 20:25, shown as "8:25 PM" under an English culture.
                DateTime startTime = value.Subtract(currentTime);
                result.finishTime =  (string)timeresult["Player.FinishTime"];
                result.startTime = startTime.ToString("h:mm tt");
                result.file = (string)timeresult["Player.Filenameandpath"];
            }
            catch (Exception x)
            {
                // A null Player.Time throws on .Length and lands here, as does a label that does
                // not match its format.
                Console.WriteLine("Error in GetPlayer Progress - " + x.Message);
                result.progress = 0;
                result.startTime = "";
                result.finishTime = "";
            }

            return result;

        }

        #endregion



        /// <summary>
        /// Ensures the plugin folder exists under the host root and seeds config.xml from
        /// defaultconf only when the file is missing, so existing user settings are never
        /// overwritten here.
        /// </summary>
        public void setPluginConfigLocation(string configRootPath)
        {
            this.ConfigRootLocation = Path.Combine(@configRootPath, "XBMC-KODI");
            if (!Directory.Exists(ConfigRootLocation))
             {
                Directory.CreateDirectory(ConfigRootLocation);
            }
            string configFile = Path.Combine(ConfigRootLocation, "config.xml");
            if (!File.Exists(configFile))
            {
                File.WriteAllText(configFile, defaultconf);
            }

        }

        /// <summary>
        /// Reads every setting into pluginSettings and copies the known ones into active and the
        /// static con. It must run after setPluginConfigLocation. The new values take effect on
        /// connections only when InitInterface runs afterwards.
        /// </summary>
        public void loadSettings()
        {

            List<MediaPlayerSetting> settings = MediaPlayerSettings.getSettingsFromFile(ConfigRootLocation);

            // Keeps the full list with the plugin name and folder, so getSettings can return it to
            // the host for editing.
            pluginSettings.settingsList = settings;
            pluginSettings.pluginName = "XBMC-KODI";
            pluginSettings.fileLocation = ConfigRootLocation;

            foreach (MediaPlayerSetting setting in settings)
            {

                switch (setting.settingName)
                {
                    case "active":
                        // The check ignores case, so "True" or "TRUE" makes the plugin active. Any
                        // other text, such as "yes", makes it inactive, and a null value throws
                        // out of this method.
                        active = (setting.settingData.ToLower() == "true" ? true : false);
                        break;
                    case "serveraddress":
                        con.ServerAddress = setting.settingData;
                        break;
                    case "httpport":
                        // "8080" becomes 8080. Non-numeric text throws FormatException to the
                        // caller, and a null value becomes 0.
                        con.httpPort = Convert.ToInt32(setting.settingData);
                        break;
                    case "jsonport":
                        con.jsonPort = Convert.ToInt32(setting.settingData);
                        break;
                    case "username":
                        con.xbmcusername = setting.settingData;
                        break;
                    case "password":
                        con.xbmcpassword = setting.settingData;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reflects the last loadSettings. Before loadSettings runs, it is false.
        /// </summary>
        public bool isActive()
        {
            return this.active;
        }


        public MediaPlayerSettings getSettings()
        {
            return pluginSettings;
        }
        /// <summary>
        /// Finds the active players, looks up thumbnail and fanart locations for library movies,
        /// episodes and songs, then loads both images through xbmcImageHelper. When no player is
        /// active, it raises PlaybackStopped instead. Any failure is swallowed and result is
        /// returned with whatever images were set, possibly none.
        /// </summary>
        public MediaArtwork getNowPlayingArtwork()
        {
            MediaArtwork result = new MediaArtwork();
            Image posterImage = null;

            Image fanartImage = null;
            Image discImage = null;
            Image logoImage = null;
            // The locations stay empty unless a lookup below succeeds. The image loading at the
            // end uses them either way.
            string thumbnail = "";
            string fanart = "";

            try
            {
                // Same active-player and manual count logic as in getNowPlaying.
                XBMCRPC.Methods.Player.GetActivePlayersResponse[] activeplayers = xbmcRPCclient.Player.GetActivePlayers().Result;
                int count = 0; //we need to count number of players manually.  Due to a recent JSON API change the below does not calculate the result.
                try
                {
                    count = activeplayers.Length;
                    Console.WriteLine("found active xbmc players: " + count);
                }
                catch (Exception)
                {
                    Console.WriteLine("found active xbmc players: " + count);

                }
                if (count > 0)
                {
                    XBMCRPC.Application.Property.Name[] names = { XBMCRPC.Application.Property.Name.version, XBMCRPC.Application.Property.Name.name };
                    XBMCRPC.Application.Property.Value results = xbmcRPCclient.Application.GetProperties(names).Result;
                    string Version = results.version.major + "." + results.version.minor;
                    Console.WriteLine("XBMC Version is: " + Version);

                    // Each player can overwrite the thumbnail and fanart from an earlier one, so
                    // the last player with a library item wins.
                    for (int i = 0; i < count; i++)
                    {

                        int itemid = 0;
                        XBMCRPC.List.Item.typeEnum type = XBMCRPC.List.Item.typeEnum.unknown;
                        XBMCRPC.Methods.Player.GetItemResponse itemresponse;
                        try
                        {
                            itemresponse = xbmcRPCclient.Player.GetItem(activeplayers[i].playerid).Result;
                            itemid = itemresponse.item.id;
                            type = itemresponse.item.type;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error in xbmcRPCclient.Player.getItem - " + ex.Message);
                            // A failed item lookup ends the loop for all players, but image
                            // loading below still runs with whatever locations were found.
                            break;
                        }

                        // video player info
                        if (activeplayers[i].type == XBMCRPC.Player.Type.video && itemid > 0)
                        {
                            // Only movies and episodes get artwork. Other video types leave both
                            // locations empty.
                            switch (type)
                            {
                                case XBMCRPC.List.Item.typeEnum.movie:
                                    {
                                        try
                                        {
                                            // Only versions 12 to 14 look up movie art here. For
                                            // any other version, both locations stay empty.
                                            if (Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14."))
                                            {
                                                XBMCRPC.Video12.Fields.Movie fields = new XBMCRPC.Video12.Fields.Movie();
                                                fields.Add(XBMCRPC.Video12.Fields.MovieItem12.thumbnail);
                                                fields.Add(XBMCRPC.Video12.Fields.MovieItem12.fanart);

                                                XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse response = new XBMCRPC.Methods12.VideoLibrary12.GetMovieDetailsResponse();
                                                try
                                                {
                                                    response = xbmcRPCclient.VideoLibrary12.GetMovieDetails(itemid, fields).Result;
                                                    // Only these two fields are requested, which is all
                                                    // the artwork needs.
                                                    thumbnail = response.moviedetails.thumbnail;
                                                    fanart = response.moviedetails.fanart;

                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", itemid));
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // This catch fills in the default name only when the
                                            // surrounding code throws. The inner catch just logs
                                            // and leaves the locations empty. The default name is
                                            // loaded through the non-special path like any other
                                            // location.
                                            thumbnail = "moviedefault.jpg";
                                            fanart = "moviedefault.jpg";
                                        }
                                        break;
                                    }   
                                case XBMCRPC.List.Item.typeEnum.episode:
                                    {
                                        try
                                        {
                                            if (Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14."))
                                            {
                                                XBMCRPC.Video12.Fields.Episode fields = new XBMCRPC.Video12.Fields.Episode();
                                                XBMCRPC.Video12.Fields.TVShow12 showfields = new XBMCRPC.Video12.Fields.TVShow12();


                                                showfields.Add(XBMCRPC.Video12.Fields.TVShowItem.thumbnail);
                                                showfields.Add(XBMCRPC.Video12.Fields.TVShowItem.fanart);

                                                fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.thumbnail);
                                                fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.season);

                                                fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.fanart);
                                                fields.Add(XBMCRPC.Video12.Fields.EpisodeItem12.tvshowid);

                                                XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse response = new XBMCRPC.Methods12.VideoLibrary12.GetEpisodeDetailsResponse();
                                                XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse showresponse = new XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse();
                                                try
                                                {
                                                    // Episode artwork comes from the parent show: the
                                                    // episode's tvshowid is used to fetch the show
                                                    // details, and the show's thumbnail and fanart are
                                                    // taken.
                                                    response = xbmcRPCclient.VideoLibrary12.GetEpisodeDetails(itemid, fields).Result;
                                                    showresponse = xbmcRPCclient.VideoLibrary12.GetTVShowDetails(response.episodedetails.tvshowid, showfields).Result;
                                                    thumbnail = showresponse.tvshowdetails.thumbnail;
                                                    fanart = showresponse.tvshowdetails.fanart;

                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetEpisodeDetails({0},)", itemid));
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Same default name as for movies, used only when the
                                            // outer part of this case throws.
                                            thumbnail = "moviedefault.jpg";
                                            fanart = "moviedefault.jpg";

                                        }
                                        break;
                                    }
                                default:
                                    break;


                            }
                        // music player info
                        }
                        else if (activeplayers[i].type == XBMCRPC.Player.Type.audio && itemid > 0)
                        {

                            // Songs use AudioLibrary12 only for versions 12 to 14. Other versions
                            // leave both locations empty.
                            try
                            {
                                if (Version.Contains("12.") || Version.Contains("13.") || Version.Contains("14."))
                                {
                                    XBMCRPC.Audio12.Fields.Song fields = new XBMCRPC.Audio12.Fields.Song();

                                    fields.Add(XBMCRPC.Audio12.Fields.SongItem.thumbnail);
                                    fields.Add(XBMCRPC.Audio12.Fields.SongItem.fanart);

                                    XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse response = new XBMCRPC.Methods12.AudioLibrary12.GetSongDetailsResponse();

                                    try
                                    {
                                        // Only the song's thumbnail and fanart are requested.
                                        response = xbmcRPCclient.AudioLibrary12.GetSongDetails(itemid, fields).Result;
                                        thumbnail = response.songdetails.thumbnail;
                                        fanart = response.songdetails.fanart;

                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine(string.Format("Error in xbmcRPCclient.VideoLibrary12.GetMovieDetails({0},)", itemid));
                                    }


                                }


                            }
                            catch (Exception e)
                            {
                                thumbnail = "moviedefault.jpg";
                                fanart = "moviedefault.jpg";
                            }
                        }
                    }
                }
                else // if not count, then player stopped, fire event
                {
                    // Raised on every call made while nothing is playing, so polling this method
                    // repeatedly repeats the event.
                    OnPlaybackStopped(new EventArgs());
                }

                // Posters are fitted to 1000×1500 and fanart to 1920×1080, but only when loaded
                // through the non-special path. Images fetched over HTTP keep their own size.
                posterImage = xbmcImageHelper(thumbnail, 1000, 1500);
                fanartImage = xbmcImageHelper(fanart, 1920, 1080);

                // The result is filled only after both images load. If either load throws, the
                // catch returns result with every image null.
                result.posterImage = posterImage;
                result.fanartImage = fanartImage;
                result.discImage = discImage;
                result.logoImage = logoImage;

            }
            catch
            {
            }

            return result;
        }
        
        /// <summary>
        /// Loads one image from a location the media center reported. Locations containing
        /// "special:" in any case are fetched over HTTP with the configured credentials, and the
        /// image is not scaled. Any other location is read through the RPC client and fitted to the
        /// requested size with FixedSize. A WebException returns null, while other errors,
        /// including a null location, reach the caller.
        /// </summary>
        private Image xbmcImageHelper(string imageLocation,int scaleWidth,int scaleHeight)
        {
            Image result = null;
            if (imageLocation.ToUpper().Contains("SPECIAL:"))
            {
                // ArtworkUri turns the special path into a URL on the HTTP server's virtual file
                // system route.
                WebRequest request = WebRequest.Create(ArtworkUri(imageLocation));

                //This should always occur for local files.
                request.Credentials = new NetworkCredential(con.xbmcusername, con.xbmcpassword);
                try
                {
                    //Get the response.
                    WebResponse response = request.GetResponse();

                    // A null stream leaves result null, which is returned as no image.
                    using (Stream posterStream = response.GetResponseStream())
                    {
                        if (posterStream != null)
                        {
                            // A bitmap read from a stream needs that stream for its whole life, so
                            // a copy is returned while the one read from the stream is released.
                            using (Bitmap downloaded = new Bitmap(posterStream))
                            {
                                result = new Bitmap(downloaded);
                            }
                            posterStream.Close();
                            posterStream.Dispose();
                        }
                    }
                }
                catch (WebException x)
                {
                    return null;
                }

            }
            else
            {
                // Blocks until the RPC client returns the stream. The bitmap is fitted with black
                // bars to the exact size requested.
                Stream posterStream = xbmcRPCclient.GetImageStream(imageLocation).Result;
                using (posterStream)
                using (Bitmap original = new Bitmap(posterStream))
                {
                    result = FixedSize(original, scaleWidth, scaleHeight);
                }
            }

            return result;
        }
        /// <summary>
        /// Fetches the thumbnail of the first active player only and returns it as a 1000×1500
        /// poster, or unscaled when it comes over HTTP. With no player active, indexing the empty
        /// array throws, and the catch returns null after logging.
        /// </summary>
        public Image getNowPlayingPoster2()
        {
            Image result = null;

            try
            {
                if (xbmcRPCclient != null)
                {

                    XBMCRPC.Methods.Player.GetActivePlayersResponse[] activeplayers = xbmcRPCclient.Player.GetActivePlayers().Result;

                    // Uses index 0, so with several active players only the first one is examined.
                    int requestid = activeplayers[0].playerid;
                    XBMCRPC.List.Fields.All fields = new XBMCRPC.List.Fields.All();
                    fields.Add(XBMCRPC.List.Fields.AllItem.thumbnail);
                    // Requests just the thumbnail field for the current item.
                    XBMCRPC.Methods.Player.GetItemResponse response = xbmcRPCclient.Player.GetItem(requestid, fields).Result;
                        // If the item is not a Media.Details.Base, the as cast gives null, and the
                        // thumbnail read below throws into the catch.
                        XBMCRPC.Media.Details.Base thumbitem = response.item as XBMCRPC.Media.Details.Base;
                    // xbmcImageHelper loads it: special paths over HTTP with credentials and
                    // unscaled, anything else through the RPC client, fitted to the poster size.
                    result = xbmcImageHelper(thumbitem.thumbnail, 1000, 1500);
                }
            }
            catch
            {
                // Reached for every failure except a WebException on the HTTP route, which
                // xbmcImageHelper already turns into null. Either way the caller receives null.
                Console.WriteLine("Unable to retrieve Now Playing Thumbnail, using default.");
            }
            return result;
        }

        /// <summary>
        /// Scales an image to fit inside Width×Height while keeping its aspect ratio, then centres
        /// it on a black canvas of exactly that size. The input image is not disposed; the caller
        /// owns both it and the returned bitmap.
        /// </summary>
        public static Image FixedSize(Image imgPhoto, int Width, int Height)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            // Each ratio is the scale that would make that side fit exactly. For example, a
            // 2000×1000 source fitted to 1000×1500 gives 0.5 for width and 1.5 for height.
            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);
            // The smaller ratio wins so that both sides fit, and the spare space on the other axis
            // is split evenly. In the example, 0.5 wins and destY = (1500 − 1000 × 0.5) / 2 = 500,
            // giving bars 500 pixels high above and below. Convert.ToInt16 rounds the offset to
            // the nearest whole number.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
                //Change the code to this for making the image to fit the best way possible into the area
                destX = System.Convert.ToInt16((Width -
                              (sourceWidth * nPercent)) / 2);
            }
            else
            {
                nPercent = nPercentW;
                //Change the code to this for making the image to fit the best way possible into the area
                destY = System.Convert.ToInt16((Height -
                              (sourceHeight * nPercent)) / 2);
            }

            // In the example, this gives a 1000×500 drawing area. The cast to int truncates any
            // fractional pixel.
            int destWidth =(int)(sourceWidth * nPercent);
            int destHeight =(int) (sourceHeight * nPercent);

            // The 24-bit format has no alpha channel, so transparent areas of the source end up
            // over the black fill.
            Bitmap bmPhoto = new Bitmap(Width, Height,
                              PixelFormat.Format24bppRgb);
            // Copies the source's DPI, so the new bitmap reports the same resolution as the
            // original.
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                             imgPhoto.VerticalResolution);

			Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.Clear(Color.Black);
            // High-quality bicubic interpolation is used for the resize. It is slower than the
            // default but gives smoother downscaled posters.
            grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // Draws the whole source rectangle into the centred destination rectangle, scaling it
            // in one step.
            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY,
                    destWidth, destHeight),
                new Rectangle(sourceX, sourceY,
                    sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            // Releases the drawing surface. The bitmap itself is returned to the caller, who then
            // owns it.
            grPhoto.Dispose();
            return bmPhoto;
        }


        /// <summary>
        /// Builds an http URL from the static con's server address and HTTP port, followed by /vfs/
        /// and the thumbnail text inserted unchanged. It reflects whatever settings were last
        /// loaded.
        /// </summary>
        private static Uri ArtworkUri(string thumbnail)
        {
            return new Uri(String.Format("http://{0}:{1}/vfs/{2}", con.ServerAddress, con.httpPort, thumbnail));
        }


        public bool isMediaPlaying()
        {
            return getPlaybackStatus() == playbackStatus.Playing;
        }
    }
}
