/*
 * xUnit tests drive the plug-in through xbmcMediaInterface and XbmcNetworking against a Stage
 * whose JSON data plays the media center's state, and stage.Save changes that data before or while
 * the plug-in asks. ConfigTests cover the config.xml under the plug-in folder and how loadSettings
 * fills the static connection xbmcMediaInterface.con. NetworkingTests cover notification events
 * over TCP, connection status events, reconnects and a server that stops and starts. JobTests read
 * now-playing details, artwork and progress from the sample files xbmc12.json and xbmc18.json, and
 * also check that polling follows the players and ends on stopListening.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MediaPlayerInterface;
using Newtonsoft.Json.Linq;
using XbmcMediaInterface;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigFileIsWrittenOnlyWhenMissing()
        {
            // The first setPluginConfigLocation creates XBMC-KODI/config.xml holding an "active"
            // setting, while the second call finds the overwritten file and must leave it as
            // written.
            string root = Stage.NewFolder();
            string file = Path.Combine(root, "XBMC-KODI", "config.xml");
            new xbmcMediaInterface().setPluginConfigLocation(root);
            Assert.Contains("<settingname>active</settingname>", File.ReadAllText(file));

            File.WriteAllText(file, "<settings />");
            new xbmcMediaInterface().setPluginConfigLocation(root);
            Assert.Equal("<settings />", File.ReadAllText(file));
        }

        [Fact]
        public void LoadSettingsFillsConnectionActiveAndSettings()
        {
            string root = Stage.NewFolder();
            xbmcMediaInterface plugin = new xbmcMediaInterface();
            plugin.setPluginConfigLocation(root);
            Stage.SetSetting(root, "serveraddress", "10.1.2.3");
            Stage.SetSetting(root, "httpport", "8081");
            Stage.SetSetting(root, "jsonport", "9091");
            Stage.SetSetting(root, "username", "kodi");
            Stage.SetSetting(root, "password", "secret");
            plugin.loadSettings();

            // "active" reads false until it is set to "True", and the plug-in only sees that
            // change after a second loadSettings call.
            Assert.False(plugin.isActive());
            Assert.Equal("10.1.2.3", xbmcMediaInterface.con.ServerAddress);
            Assert.Equal(8081, xbmcMediaInterface.con.httpPort);
            Assert.Equal(9091, xbmcMediaInterface.con.jsonPort);
            Assert.Equal("kodi", xbmcMediaInterface.con.xbmcusername);
            Assert.Equal("secret", xbmcMediaInterface.con.xbmcpassword);
            // The exact count of six settings is asserted, so adding a setting to the defaults
            // changes this number.
            Assert.Equal(6, plugin.getSettings().settingsList.Count);
            Assert.Equal("XBMC-KODI", plugin.getSettings().pluginName);

            Stage.SetSetting(root, "active", "True");
            plugin.loadSettings();
            Assert.True(plugin.isActive());
        }

        [Fact]
        public void InitInterfaceFailsOnAServerAddressThatIsNoIPAddress()
        {
            string root = Stage.NewFolder();
            xbmcMediaInterface plugin = new xbmcMediaInterface();
            plugin.setPluginConfigLocation(root);
            // The address is a host name, not an IP address, and InitInterface must answer false
            // for it.
            Stage.SetSetting(root, "serveraddress", "mediacenter.invalid");
            plugin.loadSettings();
            Assert.False(plugin.InitInterface());
        }

        [Fact]
        public void NonNumericPortThrowsToTheCaller()
        {
            string root = Stage.NewFolder();
            xbmcMediaInterface plugin = new xbmcMediaInterface();
            plugin.setPluginConfigLocation(root);
            Stage.SetSetting(root, "httpport", "eighty");
            // The FormatException from parsing "eighty" as a port is not caught inside
            // loadSettings and reaches the caller.
            Assert.Throws<FormatException>(() => plugin.loadSettings());
        }
    }

    public class NetworkingTests
    {
        [Fact]
        public void NotificationsRaiseTheMatchingEvents()
        {
            using (Stage stage = new Stage())
            {
                TcpListener notifier = new TcpListener(IPAddress.Loopback, 0);
                notifier.Start();
                // The listener is bound to port 0 so the system picks a free port, and it plays
                // the media center's notification port; startListening connects to it, so the
                // AcceptTcpClient call below returns once the plug-in has connected.
                XbmcNetworking networking = new XbmcNetworking(IPAddress.Loopback, stage.HttpPort, ((IPEndPoint)notifier.LocalEndpoint).Port, "xbmc", "xbmc");
                int started = 0, stopped = 0;
                networking.xbmcPlaybackStarted += (sender, e) => started++;
                networking.xbmcPlaybackStopped += (sender, e) => stopped++;
                networking.startListening();

                using (TcpClient connection = notifier.AcceptTcpClient())
                {
                    // Three JSON objects arrive back to back in one write with no separator, and
                    // the middle one is a GUI notification that raises neither event. Waiting for
                    // one stop and then finding exactly one start shows that the reader splits
                    // joined objects and skips methods it does not know.
                    byte[] message = Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"method\":\"Player.OnPlay\",\"params\":{}}{\"jsonrpc\":\"2.0\",\"method\":\"GUI.OnScreensaverActivated\"}{\"jsonrpc\":\"2.0\",\"method\":\"Player.OnStop\"}");
                    connection.GetStream().Write(message, 0, message.Length);
                    Stage.Wait(() => stopped == 1);
                    Assert.Equal(1, started);
                }
                notifier.Stop();
            }
        }

        [Fact]
        public void StatusEventsReportTheHostAndItsLoss()
        {
            Stage stage = new Stage();
            xbmcMediaInterface plugin = stage.Plugin(false);
            connectionStatusEventArgs last = null;
            plugin.mediaPlayerConnectionStatusChanged += (sender, e) => last = (connectionStatusEventArgs)e;
            plugin.startListening();

            // With the default sample, the host properties read "XBMC 12.3" once connected, and
            // the playing player gives Playing.
            Stage.Wait(() => last != null && last.isConnected);
            Assert.Equal("XBMC 12.3", last.connectedHostProperties);
            Assert.Equal(playbackStatus.Playing, plugin.getPlaybackStatus());

            // Once the stage is stopped, the status event must report the loss by itself, and
            // getConnectedHostProperties then gives an empty string.
            stage.Stop();
            Stage.Wait(() => !last.isConnected);
            Assert.Equal("", plugin.getConnectedHostProperties().Result);
            plugin.stopListening();
        }

        [Fact]
        public void AReconnectAndARestartLeaveOneNotificationListener()
        {
            using (Stage stage = new Stage())
            {
                xbmcMediaInterface plugin = stage.Plugin(false);
                int connected = 0, forwardedStops = 0;
                plugin.mediaPlayerConnectionStatusChanged += (sender, e) => { if (((connectionStatusEventArgs)e).isConnected) connected++; };
                // The poll loop raises its events with arguments, the forwarded notifications without.
                plugin.PlaybackStopped += (sender, e) => { if (e == null) forwardedStops++; };
                plugin.startListening();
                // The connection count climbs to 1 after startListening, to 2 after InitInterface
                // reconnects, and to 3 after stopListening and a new startListening.
                Stage.Wait(() => connected >= 1);

                // getPlaybackStatus reconnects this way after a polling error.
                plugin.InitInterface();
                Stage.Wait(() => connected >= 2);
                // The private field listenThread is read by reflection, so renaming it breaks this
                // test. Join(10000) requires the old thread to end within ten seconds of
                // stopListening.
                Thread listenThread = (Thread)typeof(xbmcMediaInterface).GetField("listenThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
                plugin.stopListening();
                Assert.True(listenThread.Join(10000));
                plugin.startListening();
                Stage.Wait(() => connected >= 3);

                // Emptying the players makes the media center stop playback. After a further 500
                // ms, exactly one forwarded stop must have arrived, which shows that a single
                // notification listener is left after the reconnect and the restart; two listeners
                // would forward two stops.
                stage.Save(data => data["players"] = new JArray());
                Stage.Wait(() => forwardedStops > 0);
                Thread.Sleep(500);
                Assert.Equal(1, forwardedStops);
            }
        }

        [Fact]
        public void PlaybackIsStoppedWhileNotConnected()
        {
            using (Stage stage = new Stage())
            {
                xbmcMediaInterface plugin = stage.Plugin(false);
                // The stage is stopped before the plug-in has polled, and getPlaybackStatus must
                // then answer Stopped and isMediaPlaying false instead of throwing.
                stage.Stop();
                Assert.Equal(playbackStatus.Stopped, plugin.getPlaybackStatus());
                Assert.False(plugin.isMediaPlaying());
            }
        }

        [Fact]
        public void PlayingIsReportedAgainAfterTheMediaCenterRestarts()
        {
            using (Stage stage = new Stage())
            {
                xbmcMediaInterface plugin = stage.Plugin(false);
                Assert.Equal(playbackStatus.Playing, plugin.getPlaybackStatus());
                // The status goes Playing, then Stopped, then Playing as the server stops and
                // starts, so getPlaybackStatus must reconnect on its own.
                stage.Stop();
                Assert.Equal(playbackStatus.Stopped, plugin.getPlaybackStatus());
                stage.Start();
                Assert.Equal(playbackStatus.Playing, plugin.getPlaybackStatus());
            }
        }
    }

    public class JobTests
    {
        [Theory]
        [InlineData("xbmc12.json")]
        [InlineData("xbmc18.json")]
        public void NowPlayingMovie(string sample)
        {
            using (Stage stage = new Stage(sample))
            {
                // Both samples must yield the same fields, although the version 12 detail types
                // hold genre and studio as lists where the older types hold a single text.
                PosterDisplayObject item = stage.Plugin().getNowPlaying();
                Assert.Equal(PosterDisplayMediaType.MOVIE, item.type);
                Assert.Equal("The Sample Movie", item.title);
                Assert.Equal("A movie to test with", item.tagline);
                Assert.Equal("Sample Studio", item.studio);
                Assert.Equal("Rated PG", item.mpaaRating);
                Assert.Equal("ac3", item.audioCodec);
                Assert.Equal("h264", item.videoCodec);
                Assert.Equal("special://masterprofile/Thumbnails/poster.png", item.thumbnail);
            }
        }

        [Theory]
        [InlineData("xbmc12.json")]
        [InlineData("xbmc18.json")]
        public void NowPlayingEpisodeTakesRatingStudioAndImagesFromItsShow(string sample)
        {
            using (Stage stage = new Stage(sample))
            {
                stage.Save(data => data["players"][0]["item"] = new JObject { ["id"] = 2, ["type"] = "episode" });
                PosterDisplayObject item = stage.Plugin().getNowPlaying();
                Assert.Equal(PosterDisplayMediaType.TV, item.type);
                Assert.Equal("Pilot", item.title);
                Assert.Equal("TV-14", item.mpaaRating);
                Assert.Equal("Sample Network", item.studio);
                Assert.Equal("/media/posters/poster.png", item.thumbnail);
                Assert.Equal("special://masterprofile/Thumbnails/fanart.png", item.background);
            }
        }

        [Theory]
        [InlineData("xbmc12.json")]
        [InlineData("xbmc18.json")]
        public void NowPlayingSong(string sample)
        {
            using (Stage stage = new Stage(sample))
            {
                // The players are replaced by one audio player, id 0, playing song 4.
                stage.Save(data => data["players"] = new JArray(new JObject { ["playerid"] = 0, ["type"] = "audio", ["item"] = new JObject { ["id"] = 4, ["type"] = "song" } }));
                PosterDisplayObject item = stage.Plugin().getNowPlaying();
                Assert.Equal(PosterDisplayMediaType.MUSIC, item.type);
                Assert.Equal("Sample Song", item.title);
            }
        }

        [Fact]
        public void MissingStreamBlanksOnlyItsOwnField()
        {
            using (Stage stage = new Stage())
            {
                // With an empty audio stream list, audioCodec becomes "" and audioChanels 0, while
                // the video codec still reads h264.
                stage.Save(data => data["movies"][0]["streamdetails"]["audio"] = new JArray());
                PosterDisplayObject item = stage.Plugin().getNowPlaying();
                Assert.Equal("", item.audioCodec);
                Assert.Equal(0, item.audioChanels);
                Assert.Equal("h264", item.videoCodec);
            }
        }

        [Fact]
        public void LabelsStandInWhenTheItemHasNoLibraryId()
        {
            using (Stage stage = new Stage())
            {
                stage.Save(data =>
                {
                    // The item has no id and the type unknown, so title and tagline come from the
                    // VideoPlayer labels, while the studio still reads Sample Studio.
                    data["players"][0]["item"] = new JObject { ["type"] = "unknown", ["label"] = "stream.mkv" };
                    data["labels"]["VideoPlayer.Title"] = "A Stream";
                    data["labels"]["VideoPlayer.Tagline"] = "Live";
                });
                PosterDisplayObject item = stage.Plugin().getNowPlaying();
                Assert.Equal("A Stream", item.title);
                Assert.Equal("Live", item.tagline);
                Assert.Equal("Sample Studio", item.studio);
            }
        }

        [Fact]
        public void ArtworkLoadsBothImageBranches()
        {
            using (Stage stage = new Stage())
            {
                MediaArtwork artwork = stage.Plugin().getNowPlayingArtwork();
                // The special:// poster comes unscaled over /vfs/, the other fanart is fitted.
                Assert.Equal(new System.Drawing.Size(200, 300), artwork.posterImage.Size);
                // The fanart keeps the 1920 by 1080 size asserted for it.
                Assert.Equal(new System.Drawing.Size(1920, 1080), artwork.fanartImage.Size);
            }
        }

        [Fact]
        public void EpisodeArtworkIsTheShowsNotTheEpisodes()
        {
            using (Stage stage = new Stage())
            {
                stage.Save(data => data["players"][0]["item"] = new JObject { ["id"] = 2, ["type"] = "episode" });
                MediaArtwork artwork = stage.Plugin().getNowPlayingArtwork();
                // These sizes belong to the show's poster and fanart, not to the episode's own
                // images.
                Assert.Equal(new System.Drawing.Size(1000, 1500), artwork.posterImage.Size);
                Assert.Equal(new System.Drawing.Size(320, 180), artwork.fanartImage.Size);
            }
        }

        [Fact]
        public void ArtworkIsLookedUpOnlyForVersions12To14()
        {
            using (Stage stage = new Stage("xbmc18.json"))
            {
                // The xbmc18 sample lies outside versions 12 to 14, so no artwork is looked up and
                // the poster stays null.
                Assert.Null(stage.Plugin().getNowPlayingArtwork().posterImage);
            }
        }

        [Fact]
        public void Poster2IsThePlayingItemsThumbnail()
        {
            using (Stage stage = new Stage())
            {
                // 200 by 300 is the size of the playing movie's thumbnail, the same size the movie
                // poster test expects.
                Assert.Equal(new System.Drawing.Size(200, 300), stage.Plugin().getNowPlayingPoster2().Size);
            }
        }

        [Theory]
        [InlineData("01:30", "03:00", 50d)]
        [InlineData("00:30:00", "02:00:00", 25d)]
        [InlineData("1:00:00", "2:00:00", double.NaN)]
        public void ProgressFromPlayerLabels(string time, string duration, double progress)
        {
            using (Stage stage = new Stage())
            {
                stage.Save(data =>
                {
                    data["labels"]["Player.Time"] = time;
                    data["labels"]["Player.Duration"] = duration;
                });
                playerProgress result = stage.Plugin().getPlayerProgress().Result;
                Assert.Equal(progress, result.progress);
                // The finish time and the file are taken unchanged from the sample data, whatever
                // the progress is.
                Assert.Equal("9:45 PM", result.finishTime);
                Assert.Equal("/media/movies/sample.mkv", result.file);
                // The start time expected here is now minus the elapsed time, formatted "h:mm tt":
                // 30 minutes for the 25 case, 1.5 minutes for the 50 case, and nothing for the NaN
                // case.
                Assert.Equal(DateTime.Now.Subtract(TimeSpan.FromMinutes(progress == 25d ? 30 : progress == 50d ? 1.5 : 0)).ToString("h:mm tt"), result.startTime);
            }
        }

        [Fact]
        public void PlaybackEventsFollowThePlayersAndStopListeningEndsThePolling()
        {
            using (Stage stage = new Stage())
            {
                xbmcMediaInterface plugin = stage.Plugin();
                int started = 0, stopped = 0;
                // No startListening call is made here, so the test relies on polling already
                // running in the plug-in that stage.Plugin() gives.
                plugin.PlaybackStarted += (sender, e) => started++;
                plugin.PlaybackStopped += (sender, e) => stopped++;

                JToken players = stage.Data["players"];
                // Emptying the players must raise a stop, and restoring the saved players must
                // raise a start.
                stage.Save(data => data["players"] = new JArray());
                Stage.Wait(() => stopped > 0);
                stage.Save(data => data["players"] = players);
                Stage.Wait(() => started > 0);

                Thread listenThread = (Thread)typeof(xbmcMediaInterface).GetField("listenThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
                // stopListening must end the polling thread, and Join(10000) allows it ten seconds
                // to do so.
                plugin.stopListening();
                Assert.True(listenThread.Join(10000));
            }
        }
    }
}
