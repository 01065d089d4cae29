/*
 * Replacement for the outside JSON-RPC client library: the method groups that Client exposes,
 * each sending the media center's JSON-RPC methods under their own names, and the answers they
 * are read into.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace XBMCRPC.Methods
{
    /// <summary>
    /// Each method group forwards its call to Client.Invoke with the media center's method name and
    /// an anonymous object whose property names become the request's parameter names, read into the
    /// answer class named by the type argument; the groups in Methods12 send the same method names
    /// as the older groups and differ only in their field-set and answer types.
    /// </summary>
    public class PlayerMethods
    {
        private readonly Client client;
        internal PlayerMethods(Client client) { this.client = client; }

        public Task<Player.GetActivePlayersResponse[]> GetActivePlayers()
        {
            return client.Invoke<Player.GetActivePlayersResponse[]>("Player.GetActivePlayers", null);
        }

        public Task<Player.GetItemResponse> GetItem(int playerid)
        {
            return client.Invoke<Player.GetItemResponse>("Player.GetItem", new { playerid });
        }

        public Task<Player.GetItemResponse> GetItem(int playerid, global::XBMCRPC.List.Fields.All properties)
        {
            return client.Invoke<Player.GetItemResponse>("Player.GetItem", new { playerid, properties });
        }
    }

    public class ApplicationMethods
    {
        private readonly Client client;
        internal ApplicationMethods(Client client) { this.client = client; }

        public Task<global::XBMCRPC.Application.Property.Value> GetProperties(global::XBMCRPC.Application.Property.Name[] properties)
        {
            return client.Invoke<global::XBMCRPC.Application.Property.Value>("Application.GetProperties", new { properties });
        }
    }

    public class XBMCMethods
    {
        private readonly Client client;
        internal XBMCMethods(Client client) { this.client = client; }

        /// <summary>
        /// Answers each label with its current value.
        /// </summary>
        public Task<JObject> GetInfoLabels(string[] labels)
        {
            return client.Invoke<JObject>("XBMC.GetInfoLabels", new { labels });
        }
    }

    public class VideoLibraryMethods
    {
        private readonly Client client;
        internal VideoLibraryMethods(Client client) { this.client = client; }

        public Task<VideoLibrary.GetMovieDetailsResponse> GetMovieDetails(int movieid, global::XBMCRPC.Video.Fields.Movie properties)
        {
            return client.Invoke<VideoLibrary.GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        }

        public Task<VideoLibrary.GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, global::XBMCRPC.Video.Fields.Episode properties)
        {
            return client.Invoke<VideoLibrary.GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        }

        public Task<VideoLibrary.GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, global::XBMCRPC.Video.Fields.TVShow properties)
        {
            return client.Invoke<VideoLibrary.GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
        }
    }

    public class AudioLibraryMethods
    {
        private readonly Client client;
        internal AudioLibraryMethods(Client client) { this.client = client; }

        public Task<AudioLibrary.GetSongDetailsResponse> GetSongDetails(int songid, global::XBMCRPC.Audio.Fields.Song properties)
        {
            return client.Invoke<AudioLibrary.GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
        }
    }
}

namespace XBMCRPC.Methods.Player
{
    public class GetActivePlayersResponse
    {
        public int playerid { get; set; }
        public global::XBMCRPC.Player.Type type { get; set; }
    }

    public class GetItemResponse
    {
        public global::XBMCRPC.List.Item.All item { get; set; }
    }
}

namespace XBMCRPC.Methods.VideoLibrary
{
    public class GetMovieDetailsResponse
    {
        public global::XBMCRPC.Video.Details.Movie moviedetails { get; set; }
    }

    public class GetEpisodeDetailsResponse
    {
        public global::XBMCRPC.Video.Details.Episode episodedetails { get; set; }
    }

    public class GetTVShowDetailsResponse
    {
        public global::XBMCRPC.Video.Details.TVShow tvshowdetails { get; set; }
    }
}

namespace XBMCRPC.Methods.AudioLibrary
{
    public class GetSongDetailsResponse
    {
        public global::XBMCRPC.Audio.Details.Song songdetails { get; set; }
    }
}

namespace XBMCRPC.Methods12
{
    /// <summary>
    /// The same library methods as VideoLibraryMethods, with the field sets and answers of API
    /// version 12.
    /// </summary>
    public class VideoLibrary12Methods
    {
        private readonly Client client;
        internal VideoLibrary12Methods(Client client) { this.client = client; }

        public Task<VideoLibrary12.GetMovieDetailsResponse> GetMovieDetails(int movieid, global::XBMCRPC.Video12.Fields.Movie properties)
        {
            return client.Invoke<VideoLibrary12.GetMovieDetailsResponse>("VideoLibrary.GetMovieDetails", new { movieid, properties });
        }

        public Task<VideoLibrary12.GetEpisodeDetailsResponse> GetEpisodeDetails(int episodeid, global::XBMCRPC.Video12.Fields.Episode properties)
        {
            return client.Invoke<VideoLibrary12.GetEpisodeDetailsResponse>("VideoLibrary.GetEpisodeDetails", new { episodeid, properties });
        }

        public Task<VideoLibrary12.GetTVShowDetailsResponse> GetTVShowDetails(int tvshowid, global::XBMCRPC.Video12.Fields.TVShow12 properties)
        {
            return client.Invoke<VideoLibrary12.GetTVShowDetailsResponse>("VideoLibrary.GetTVShowDetails", new { tvshowid, properties });
        }
    }

    public class AudioLibrary12Methods
    {
        private readonly Client client;
        internal AudioLibrary12Methods(Client client) { this.client = client; }

        public Task<AudioLibrary12.GetSongDetailsResponse> GetSongDetails(int songid, global::XBMCRPC.Audio12.Fields.Song properties)
        {
            return client.Invoke<AudioLibrary12.GetSongDetailsResponse>("AudioLibrary.GetSongDetails", new { songid, properties });
        }
    }
}

namespace XBMCRPC.Methods12.VideoLibrary12
{
    public class GetMovieDetailsResponse
    {
        public global::XBMCRPC.Video12.Details.Movie12 moviedetails { get; set; }
    }

    public class GetEpisodeDetailsResponse
    {
        public global::XBMCRPC.Video12.Details.Episode12 episodedetails { get; set; }
    }

    public class GetTVShowDetailsResponse
    {
        public global::XBMCRPC.Video12.Details.TVShow12 tvshowdetails { get; set; }
    }
}

namespace XBMCRPC.Methods12.AudioLibrary12
{
    public class GetSongDetailsResponse
    {
        public global::XBMCRPC.Audio12.Details.Song songdetails { get; set; }
    }
}
