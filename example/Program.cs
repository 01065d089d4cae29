/*
 * Loads the plug-in from the config root given as the first argument and quits early when its
 * config marks it inactive or its setup fails. Otherwise it attaches handlers to the connection
 * and playback events and starts listening. For the given number of rounds it waits three seconds,
 * then polls and prints the playback status, the now-playing item, the progress and both artwork
 * calls, and finally stops listening. The exit code is 1 for missing arguments or failed setup and
 * 0 otherwise.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using MediaPlayerInterface;
using XbmcMediaInterface;

namespace ExampleHost
{
    /// <summary>
    /// Example host: does the part of the host display program that loads the plug-in, and no
    /// more. Run it with a config root folder and a number of rounds; every line it prints itself
    /// starts with "[host]".
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("[host] usage: ExampleHost.exe <config root> [rounds=3]");
                return 1;
            }
            // Convert.ToInt32 throws on a non-numeric second argument, ending the program; a count
            // of zero or less skips the polling loop entirely.
            int rounds = args.Length > 1 ? Convert.ToInt32(args[1]) : 3;

            xbmcMediaInterface plugin = new xbmcMediaInterface();
            plugin.setPluginConfigLocation(args[0]);
            plugin.loadSettings();
            if (!plugin.isActive())
            {
                Console.WriteLine("[host] plug-in is not active: set active to True in " + Path.Combine(args[0], "XBMC-KODI", "config.xml"));
                return 0;
            }

            if (!plugin.InitInterface())
            {
                Console.WriteLine("[host] the plug-in could not be set up: serveraddress in " + Path.Combine(args[0], "XBMC-KODI", "config.xml") + " must be an IP address");
                return 1;
            }
            plugin.mediaPlayerConnectionStatusChanged += (sender, e) =>
            {
                // XbmcNetworking raises connectionStatusEventArgs both on connecting and, once per
                // outage, on losing the connection, when the host properties are empty.
                connectionStatusEventArgs status = e as connectionStatusEventArgs;
                Console.WriteLine("[host] connection status: " + status.isConnected + " " + status.connectedHostProperties);
            };
            plugin.PlaybackStarted += (sender, e) => Console.WriteLine("[host] PlaybackStarted");
            plugin.PlaybackStopped += (sender, e) => Console.WriteLine("[host] PlaybackStopped");
            // The handlers are attached before listening starts because the background thread may
            // report the first connection at once, and a later subscription would miss it.
            plugin.startListening();

            for (int round = 1; round <= rounds; round++)
            {
                // The wait comes before the first poll so the background connection has time to
                // come up.
                Thread.Sleep(3000);
                Console.WriteLine("[host] round " + round + ": status " + plugin.getPlaybackStatus() + ", isMediaPlaying " + plugin.isMediaPlaying());
                PosterDisplayObject item = plugin.getNowPlaying();
                Console.WriteLine("[host] now playing: " + item.type + " | " + item.title + " | " + item.tagline + " | " + item.studio + " | " + item.mpaaRating
                    + " | audio " + item.audioCodec + " | video " + item.videoCodec + " | thumbnail " + item.thumbnail + " | background " + item.background);
                // Result blocks the main thread until the progress request finishes; a failure
                // inside it surfaces as an AggregateException.
                playerProgress progress = plugin.getPlayerProgress().Result;
                Console.WriteLine("[host] progress: " + progress.progress + "% started " + progress.startTime + " finishes " + progress.finishTime + " file " + progress.file);
                MediaArtwork artwork = plugin.getNowPlayingArtwork();
                Console.WriteLine("[host] artwork: poster " + describe(artwork.posterImage) + ", fanart " + describe(artwork.fanartImage));
                Console.WriteLine("[host] poster2: " + describe(plugin.getNowPlayingPoster2()));
            }

            // In XbmcNetworking this closes the open connection, so the background thread ends
            // without reporting the loss or retrying.
            plugin.stopListening();
            Console.WriteLine("[host] done");
            return 0;
        }

        /// <summary>
        /// Gives the size of an image, or "none" when there is none.
        /// </summary>
        static string describe(Image image)
        {
            return image == null ? "none" : image.Width + "x" + image.Height;
        }
    }
}
