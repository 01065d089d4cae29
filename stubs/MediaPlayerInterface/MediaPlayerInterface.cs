/*
 * Stand-in for the host display program's contract assembly (the host is not available here).
 * It holds only what the plug-in uses: the plug-in interface, the display object and its enums,
 * the settings read from config.xml, and the event and result types the plug-in hands back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace MediaPlayerInterface
{
    public enum PosterDisplayMediaType { MOVIE, TV, MUSIC }

    public enum PosterDisplayHeader { DEFAULT }

    public enum PosterDisplayTrailerType { NONE, MEDIA }

    public enum playbackStatus { Stopped, Playing }

    /// <summary>
    /// What the host shows for the playing item.
    /// </summary>
    public class PosterDisplayObject
    {
        public string filename;
        public PosterDisplayMediaType type;
        public PosterDisplayHeader header;
        public string title;
        public string tagline;
        public string genre;
        public string plot;
        public string plotOutline;
        public string mpaaRating;
        public double aspectRatio;
        public string studio;
        public string audioCodec;
        public int audioChanels;
        public string videoCodec;
        public double totalTime;
        public string runtime;
        public int year;
        public string thumbnail;
        public string background;
        public PosterDisplayTrailerType trailerType;
        public string trailerURL;
        public string resolution;
        public string imdbid;
        public string motionPosterPath;
        public bool ShowMotionPoster;
    }

    /// <summary>
    /// One setting element of a plug-in's config.xml.
    /// </summary>
    [XmlType("setting")]
    public class MediaPlayerSetting
    {
        [XmlElement("settingorder")]
        public int settingOrder { get; set; }
        [XmlElement("datatype")]
        public string dataType { get; set; }
        [XmlElement("settingname")]
        public string settingName { get; set; }
        [XmlElement("settingdescription")]
        public string settingDescription { get; set; }
        [XmlElement("settingdata")]
        public string settingData { get; set; }
    }

    /// <summary>
    /// A plug-in's settings as the host keeps them for editing.
    /// </summary>
    public class MediaPlayerSettings
    {
        public List<MediaPlayerSetting> settingsList { get; set; }
        public string pluginName { get; set; }
        public string fileLocation { get; set; }

        /// <summary>
        /// Reads folder/config.xml, a settings element holding setting elements.
        /// </summary>
        public static List<MediaPlayerSetting> getSettingsFromFile(string folder)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<MediaPlayerSetting>), new XmlRootAttribute("settings"));
            using (StreamReader reader = new StreamReader(Path.Combine(folder, "config.xml")))
            {
                return (List<MediaPlayerSetting>)serializer.Deserialize(reader);
            }
        }
    }

    public class connectionStatusEventArgs : EventArgs
    {
        public string connectedHostProperties { get; set; }
        public bool isConnected { get; set; }
    }

    public class playerProgress
    {
        public double progress { get; set; }
        public string startTime { get; set; }
        public string finishTime { get; set; }
        public string file { get; set; }
        public string timeRemaining { get; set; }

        public playerProgress(double progress, string startTime, string finishTime, string file, string timeRemaining)
        {
            this.progress = progress;
            this.startTime = startTime;
            this.finishTime = finishTime;
            this.file = file;
            this.timeRemaining = timeRemaining;
        }
    }

    public class MediaArtwork
    {
        public Image posterImage { get; set; }
        public Image fanartImage { get; set; }
        public Image discImage { get; set; }
        public Image logoImage { get; set; }
    }
}

namespace MediaPlayerInterface.MediaPlayerInterface
{
    /// <summary>
    /// The contract through which the host loads and calls a media player plug-in.
    /// </summary>
    public interface IMediaPlayerInterface
    {
        event EventHandler mediaPlayerCommandRecieved;
        event EventHandler PlaybackStarted;
        event EventHandler PlaybackStopped;
        event EventHandler ProgressUpdated;
        event EventHandler showTheaterInfo;
        event EventHandler showPoster;
        event EventHandler showTrailer;
        event EventHandler hideTrailer;
        event EventHandler mediaPlayerConnectionStatusChanged;

        void setPluginConfigLocation(string configRootPath);
        void loadSettings();
        bool isActive();
        MediaPlayerSettings getSettings();
        bool InitInterface();
        void startListening();
        void stopListening();
        Task<string> getConnectedHostProperties();
        PosterDisplayObject getNowPlaying();
        MediaArtwork getNowPlayingArtwork();
        Image getNowPlayingPoster2();
        string getPosterDisplayObjectinfo(string ItemId, string UserId);
        Task<playerProgress> getPlayerProgress();
        playbackStatus getPlaybackStatus();
        bool isMediaPlaying();
    }
}
