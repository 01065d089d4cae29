/*
 * Replacement for the outside JSON-RPC client library: the media center's data types that the
 * plug-in reads, and the field sets it asks for. A field set is a list of field names that is
 * sent as the request's properties; AllFields gives every field that its details type holds.
 */
using System;
using System.Collections.Generic;

namespace XBMCRPC.Player
{
    /// <summary>
    /// Plain data classes and enums that answers are read into, plus field-set lists that are sent
    /// as properties; where AllFields exists it adds every member of its enum in declared order,
    /// because Enum.GetValues returns the values sorted and these enums use the default values 0,
    /// 1, 2 and so on.
    /// </summary>
    public enum Type { video, audio, picture }
}

namespace XBMCRPC.Application.Property
{
    public enum Name { version, name }

    public class Value
    {
        public VersionValue version { get; set; }
        public string name { get; set; }
    }

    public class VersionValue
    {
        public int major { get; set; }
        public int minor { get; set; }
    }
}

namespace XBMCRPC.Media.Details
{
    public class Base
    {
        public string label { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
    }
}

namespace XBMCRPC.List.Item
{
    public enum typeEnum { unknown, movie, episode, song }

    /// <summary>
    /// The item a player is playing.
    /// </summary>
    public class All : global::XBMCRPC.Media.Details.Base
    {
        public int id { get; set; }
        public typeEnum type { get; set; }
    }
}

namespace XBMCRPC.List.Fields
{
    public enum AllItem { thumbnail }

    public class All : List<AllItem> { }
}

namespace XBMCRPC.Video
{
    /// <summary>
    /// The audio and video streams of a file.
    /// </summary>
    public class Streams
    {
        public audioItem[] audio { get; set; }
        public videoItem[] video { get; set; }

        public class audioItem
        {
            public string codec { get; set; }
            public int channels { get; set; }
        }

        public class videoItem
        {
            public double aspect { get; set; }
            public string codec { get; set; }
            public int height { get; set; }
            public int duration { get; set; }
        }
    }
}

namespace XBMCRPC.Video.Details
{
    public class Movie : global::XBMCRPC.Media.Details.Base
    {
        public string title { get; set; }
        public string genre { get; set; }
        public string studio { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string runtime { get; set; }
        public int year { get; set; }
        public string trailer { get; set; }
        public string file { get; set; }
        public string imdbnumber { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class Episode : global::XBMCRPC.Media.Details.Base
    {
        public int tvshowid { get; set; }
        public string title { get; set; }
        public string showtitle { get; set; }
        public string runtime { get; set; }
        public string file { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class TVShow : global::XBMCRPC.Media.Details.Base
    {
        public string mpaa { get; set; }
        public string studio { get; set; }
    }
}

namespace XBMCRPC.Video.Fields
{
    public enum MovieItem { title, genre, studio, tagline, mpaa, thumbnail, fanart, trailer, file, imdbnumber, streamdetails }

    public class Movie : List<MovieItem> { }

    public enum EpisodeItem { tvshowid, title, showtitle, runtime, file, thumbnail, fanart, streamdetails }

    public class Episode : List<EpisodeItem>
    {
        public static Episode AllFields()
        {
            Episode fields = new Episode();
            fields.AddRange((EpisodeItem[])Enum.GetValues(typeof(EpisodeItem)));
            return fields;
        }
    }

    public enum TVShowItem { mpaa, studio, thumbnail, fanart }

    public class TVShow : List<TVShowItem>
    {
        public static TVShow AllFields()
        {
            TVShow fields = new TVShow();
            fields.AddRange((TVShowItem[])Enum.GetValues(typeof(TVShowItem)));
            return fields;
        }
    }
}

namespace XBMCRPC.Video12.Details
{
    /// <summary>
    /// Version 12 movie: genre and studio are lists.
    /// </summary>
    public class Movie12 : global::XBMCRPC.Media.Details.Base
    {
        public string title { get; set; }
        public string[] genre { get; set; }
        public string[] studio { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string runtime { get; set; }
        public int year { get; set; }
        public string trailer { get; set; }
        public string file { get; set; }
        public string imdbnumber { get; set; }
        public global::XBMCRPC.Video.Streams streamdetails { get; set; }
    }

    public class Episode12 : global::XBMCRPC.Media.Details.Base
    {
        public int tvshowid { get; set; }
        public string title { get; set; }
        public string showtitle { get; set; }
        public string runtime { get; set; }
        public string file { get; set; }
        public global::XBMCRPC.Video.Streams streamdetails { get; set; }
    }

    public class TVShow12 : global::XBMCRPC.Media.Details.Base
    {
        public string mpaa { get; set; }
        public string[] studio { get; set; }
    }
}

namespace XBMCRPC.Video12.Fields
{
    public enum MovieItem12 { title, genre, studio, tagline, mpaa, thumbnail, fanart, trailer, file, imdbnumber, streamdetails }

    public class Movie : List<MovieItem12> { }

    public enum EpisodeItem12 { tvshowid, title, originaltitle, showtitle, season, episode, rating, file, thumbnail, fanart, streamdetails }

    public class Episode : List<EpisodeItem12> { }

    public enum TVShowItem { mpaa, studio, thumbnail, fanart }

    public class TVShow12 : List<TVShowItem>
    {
        public static TVShow12 AllFields()
        {
            TVShow12 fields = new TVShow12();
            fields.AddRange((TVShowItem[])Enum.GetValues(typeof(TVShowItem)));
            return fields;
        }
    }
}

namespace XBMCRPC.Audio.Details
{
    /// <summary>
    /// Older song: one artist text.
    /// </summary>
    public class Song : global::XBMCRPC.Media.Details.Base
    {
        public string title { get; set; }
        public string artist { get; set; }
        public int duration { get; set; }
        public int year { get; set; }
        public string file { get; set; }
    }
}

namespace XBMCRPC.Audio.Fields
{
    public enum SongItem { title, artist, duration, year, file, thumbnail, fanart }

    public class Song : List<SongItem>
    {
        public static Song AllFields()
        {
            Song fields = new Song();
            fields.AddRange((SongItem[])Enum.GetValues(typeof(SongItem)));
            return fields;
        }
    }
}

namespace XBMCRPC.Audio12.Details
{
    /// <summary>
    /// Version 12 song: artist is a list.
    /// </summary>
    public class Song : global::XBMCRPC.Media.Details.Base
    {
        public string title { get; set; }
        public string[] artist { get; set; }
        public int duration { get; set; }
        public int year { get; set; }
        public string file { get; set; }
    }
}

namespace XBMCRPC.Audio12.Fields
{
    public enum SongItem { title, artist, duration, year, file, thumbnail, fanart }

    public class Song : List<SongItem>
    {
        public static Song AllFields()
        {
            Song fields = new Song();
            fields.AddRange((SongItem[])Enum.GetValues(typeof(SongItem)));
            return fields;
        }
    }
}
