/*
 * Static BuildPdo overloads turn two song shapes, two movie shapes and two episode shapes into a
 * new PosterDisplayObject, and fill fields the source lacks with empty strings or zeros. The movie
 * and episode builders read codec, channel, aspect, duration and height from the first video and
 * audio stream only, and each read has its own try/catch so a missing stream blanks just that
 * field. The episode builders first open a client from the connection settings in
 * xbmcMediaInterface.con and wait for the parent show's details. They take rating and studio from
 * the show, and use the show's fanart and thumbnail over the episode's when those are set. Movie
 * and episode builders log any other exception to the console and still return the partly filled
 * object, while the song builders let exceptions reach the caller.
 */
using System;
using XBMCRPC.Methods;
using XBMCRPC.Video;
using XBMCRPC.Methods.VideoLibrary;
using XBMCRPC.Video12;
using XBMCRPC.Video.Details;


namespace XbmcMediaInterface
{
    /// <summary>
    /// Holds no fields, so calls share no state here; the compiler picks the overload from the
    /// static type of the first argument.
    /// </summary>
    public static class pdoBuilder
    {
        /// <summary>
        /// Older song shape: artist is a single value and the record label goes into studio. With
        /// no try/catch, a null song throws straight to the caller.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Audio.Details.Song audio, bool useInfoLabels)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();
            pdo.filename = audio.file;
            pdo.type = MediaPlayerInterface.PosterDisplayMediaType.MUSIC;
            pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;
            pdo.title = audio.title;
            // Concatenation treats null as empty, so artist "A" and title "B" give "A - B", and a
            // null artist gives " - B".
            pdo.tagline = audio.artist + " - " + audio.title;
            pdo.mpaaRating = "";
            pdo.aspectRatio = 0.0;
            pdo.studio = audio.label;
            pdo.audioCodec = "";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            pdo.totalTime = audio.duration;
            pdo.year = audio.year;
            pdo.trailerURL = "";
            // Songs get resolution "0", while movie and episode builders fall back to "" when the
            // stream height can't be read.
            pdo.resolution = "0";
            pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;

            return pdo;
        }

        /// <summary>
        /// Audio12 song: artist is an array here and there is no label read, so studio stays "". An
        /// empty or null artist array throws out of this method uncaught.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Audio12.Details.Song audio, bool useInfoLabels)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();
            pdo.filename = audio.file;
            pdo.type = MediaPlayerInterface.PosterDisplayMediaType.MUSIC;
            pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;
            pdo.title = audio.title;
            // Only the first artist is used: artist {"A","B"} with title "T" gives "A - T".
            pdo.tagline = audio.artist[0] + " - " + audio.title;
            pdo.mpaaRating = "";
            pdo.aspectRatio = 0.0;
            pdo.studio = "";
            pdo.audioCodec = "";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            pdo.totalTime = audio.duration;
            pdo.year = audio.year;
            pdo.trailerURL = "";
            pdo.resolution = "0";
            pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;

            return pdo;
        }


        /// <summary>
        /// Movie12 shape: genre and studio are arrays, and only their first entries are kept.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Movie12 movie, bool getPosterFromTMDB)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();
                // If anything throws past this point, fields set before the failure keep their
                // values and later ones keep the object's defaults, since the catch only logs.
                try
                {
                    pdo.type = MediaPlayerInterface.PosterDisplayMediaType.MOVIE;
                    pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;


                    // Both the null check and the length check are needed: an empty array would
                    // throw on [0] and abort every later field through the outer catch.
                    if (movie.genre != null && movie.genre.Length > 0)
                    {
                        pdo.genre = movie.genre[0];
                    }
                    else
                    {
                        pdo.genre = "";
                    }
                    // Each text field is mapped from null to "", so on a normal return these
                    // fields hold "" rather than null.
                    pdo.title = movie.title == null ? "" : movie.title;
                    pdo.tagline = movie.tagline == null ? "" : movie.tagline;
                    pdo.mpaaRating = movie.mpaa == null ? "" : movie.mpaa;
                    pdo.plot = movie.plot == null ? "" : movie.plot;
                    pdo.plotOutline = movie.plotoutline == null ? "" : movie.plotoutline;
                    pdo.motionPosterPath = "";
                    pdo.ShowMotionPoster = false;
                    // Each stream read sits in its own try because streamdetails, its video list
                    // or its first entry may be missing. A null or an empty list throws here and
                    // resets only this one field instead of skipping the rest of the record.
                    try
                    {
                        pdo.aspectRatio = movie.streamdetails.video[0].aspect;
                    }
                    catch
                    {
                        pdo.aspectRatio = 0.0;
                    }
                    if (movie.studio != null && movie.studio.Length > 0)
                    {
                        pdo.studio = movie.studio[0];
                    }
                    else
                    {
                        pdo.studio = "";
                    }
                    try
                    {
                        pdo.audioCodec = movie.streamdetails.audio[0].codec;
                    }
                    catch
                    {
                        pdo.audioCodec = "";
                    }
                    try
                    {
                        pdo.audioChanels = movie.streamdetails.audio[0].channels;
                    }
                    catch
                    {
                        pdo.audioChanels = 0;
                    }
                    try
                    {
                        pdo.videoCodec = movie.streamdetails.video[0].codec;
                    }
                    catch
                    {
                        pdo.videoCodec = "";
                    }
                    try
                    {
                        // Uses the first video stream's duration, not the runtime field, which is
                        // copied separately below.
                        pdo.totalTime = movie.streamdetails.video[0].duration;
                    }
                    catch
                    {
                        pdo.totalTime = 0.0;
                    }
                    pdo.runtime = movie.runtime == null ? "" : movie.runtime;
                    pdo.year = movie.year;
                    pdo.thumbnail = movie.thumbnail == null ? "" : movie.thumbnail;
                    pdo.background = movie.fanart == null ? "" : movie.fanart;
                    // Movies get trailer type NONE even though the trailer path is still copied
                    // into trailerURL.
                    pdo.trailerType = MediaPlayerInterface.PosterDisplayTrailerType.NONE;
                    pdo.trailerURL = movie.trailer == null ? "" : movie.trailer;
                    try
                    {
                        // The frame height becomes the resolution text: a height of 1080 gives
                        // "1080".
                        pdo.resolution = movie.streamdetails.video[0].height.ToString();
                    }
                    catch
                    {
                        pdo.resolution = "";
                    }
                    pdo.imdbid = movie.imdbnumber == null ? "" : movie.imdbnumber;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in pdobuilder/xbmcmovie12: " + ex.Message);
                }
            return pdo;
        }

        /// <summary>
        /// Older Movie shape: genre and studio are plain strings here, so they are copied whole
        /// with null mapped to "" instead of taking a first element.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Movie movie, bool getPosterFromTMDB)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();
            try
            {
                pdo.type = MediaPlayerInterface.PosterDisplayMediaType.MOVIE;
                pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;
                pdo.genre = movie.genre == null ? "" : movie.genre;
                pdo.title = movie.title == null ? "" : movie.title;
                pdo.tagline = movie.tagline == null ? "" : movie.tagline;
                pdo.mpaaRating = movie.mpaa == null ? "" : movie.mpaa;
                pdo.plot = movie.plot == null ? "" : movie.plot;
                pdo.plotOutline = movie.plotoutline == null ? "" : movie.plotoutline;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;

                try
                {
                    pdo.aspectRatio = movie.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0.0;
                }
                // Copied directly because this shape holds one studio string, not an array.
                pdo.studio = movie.studio == null ? "" : movie.studio;
                try
                {
                    pdo.audioCodec = movie.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = movie.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                try
                {
                    pdo.videoCodec = movie.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                try
                {
                    pdo.totalTime = movie.streamdetails.video[0].duration;
                }
                catch
                {
                    // Same fallback as the other stream fields: a missing first video stream
                    // leaves total time at 0.
                    pdo.totalTime = 0.0;
                }
                pdo.runtime = movie.runtime == null ? "" : movie.runtime;
                pdo.year = movie.year;
                pdo.thumbnail = movie.thumbnail == null ? "" : movie.thumbnail;
                pdo.background = movie.fanart == null ? "" : movie.fanart;
                pdo.trailerType = MediaPlayerInterface.PosterDisplayTrailerType.NONE;
                pdo.trailerURL = movie.trailer == null ? "" : movie.trailer;
                try
                {
                    pdo.resolution = movie.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                pdo.imdbid = movie.imdbnumber == null ? "" : movie.imdbnumber;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in PosterDisplayObject/xbmcmovie Constructor: " + ex.Message);
            }
            return pdo;
        }




        /// <summary>
        /// Older episode shape. The show lookup runs before any field is set, so if the connection
        /// or request fails, the catch returns an object holding only its defaults.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Episode episode, bool useInfoLabels)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();

            try
            {
                 // A new client is built on every call from the shared connection settings in
                 // xbmcMediaInterface.con, with console and file logging turned on.
                 XBMCRPC.Client client = new XBMCRPC.Client(xbmcMediaInterface.con.ServerAddress, xbmcMediaInterface.con.httpPort, xbmcMediaInterface.con.xbmcusername, xbmcMediaInterface.con.xbmcpassword);
                 client.logtoconsole = true;
                 client.logtofile = true;
                // Result blocks this thread until the server answers. A faulted request throws
                // here and lands in the outer catch.
                XBMCRPC.Methods.VideoLibrary.GetTVShowDetailsResponse r = client.VideoLibrary.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video.Fields.TVShow.AllFields()).Result;
                 XBMCRPC.Video.Details.TVShow tvshow = r.tvshowdetails;
                // Show fanart wins and episode fanart is used only when the show's is null; an
                // empty but non-null show value still wins.
                if (tvshow.fanart != null) pdo.background = tvshow.fanart; else pdo.background = episode.fanart;
                
                if (tvshow.thumbnail != null) pdo.thumbnail = tvshow.thumbnail; else pdo.thumbnail = episode.thumbnail;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                pdo.type = MediaPlayerInterface.PosterDisplayMediaType.TV;
                pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;
                pdo.title = episode.title == null ? "" : episode.title;
                // Uses the title after null mapping, so showtitle "S" and a null title give "S -
                // ".
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // Copied without a null check, so a show with no rating leaves mpaaRating null in
                // this overload.
                pdo.mpaaRating = tvshow.mpaa;
                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0.0;
                }
                // This show shape holds studio as one string.
                pdo.studio = tvshow.studio == null ? "" : tvshow.studio;
                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                try
                {
                    pdo.totalTime = episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = episode.runtime == null ? "" : episode.runtime;
                // Episodes always get year 0; neither the episode's nor the show's year is read.
                pdo.year = 0;
                // Trailer type is MEDIA while the URL stays empty.
                pdo.trailerType = MediaPlayerInterface.PosterDisplayTrailerType.MEDIA;
                pdo.trailerURL = "";
                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                pdo.imdbid = "";
                
           
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode11 Constructor: " + ex.Message);
            }
            return pdo;
        }

        /// <summary>
        /// Episode12 shape: same flow as the older episode builder, but it uses the VideoLibrary12
        /// methods and the TVShow12 details, whose studio is an array.
        /// </summary>
        public static MediaPlayerInterface.PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Episode12 episode, bool useInfoLabels)
        {
            MediaPlayerInterface.PosterDisplayObject pdo = new MediaPlayerInterface.PosterDisplayObject();

            try
            {
                XBMCRPC.Client client = new XBMCRPC.Client(xbmcMediaInterface.con.ServerAddress, xbmcMediaInterface.con.httpPort, xbmcMediaInterface.con.xbmcusername, xbmcMediaInterface.con.xbmcpassword);
                client.logtoconsole = true;
                client.logtofile = true;
                // Blocks on Result as in the older overload; a failure here skips every field
                // assignment below.
                XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse r = client.VideoLibrary12.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video12.Fields.TVShow12.AllFields()).Result;
                XBMCRPC.Video12.Details.TVShow12 tvshow = r.tvshowdetails;
                
                if (tvshow.fanart != null) pdo.background = tvshow.fanart; 
                else pdo.background = episode.fanart;
                // The thumbnail follows the same rule as fanart: the show's value if not null,
                // else the episode's.
                if (tvshow.thumbnail != null) pdo.thumbnail = tvshow.thumbnail;
                else pdo.thumbnail = episode.thumbnail;
            
                pdo.type = MediaPlayerInterface.PosterDisplayMediaType.TV;
                pdo.header = MediaPlayerInterface.PosterDisplayHeader.DEFAULT;
                pdo.title = episode.title == null ? "" : episode.title;
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // Here a missing show rating becomes "" instead of null.
                pdo.mpaaRating = tvshow.mpaa == null ? "" : tvshow.mpaa;
                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect;
                }
                catch
                {
                    pdo.aspectRatio = 0.0;
                }
                // Takes the first studio of the show; a null or empty array gives "" instead of
                // throwing.
                if (tvshow.studio != null && tvshow.studio.Length > 0)
                {
                    pdo.studio = tvshow.studio[0];
                }
                else
                {
                    pdo.studio = "";
                }
                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                try
                {
                    pdo.totalTime = episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                // Runtime is copied as-is, so a null episode runtime stays null in this overload.
                pdo.runtime = episode.runtime;
                pdo.year = 0;
                // As in the older episode builder, the trailer type is MEDIA with an empty URL.
                pdo.trailerType = MediaPlayerInterface.PosterDisplayTrailerType.MEDIA;
                pdo.trailerURL = "";
                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                pdo.imdbid = "";
                // The motion-poster fields are set last, so if an earlier step throws they keep
                // the object's defaults.
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;


            }
            catch (Exception ex)
            {
                // Logs only the message; the caller still receives the partly filled object.
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode12 Constructor: " + ex.Message);
            }
            return pdo;
        }
    }
}
