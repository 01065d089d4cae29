/*
 * Stand-in for the networked media center, which is not available here. It serves on 127.0.0.1
 * what a data file holds: JSON-RPC at /jsonrpc over HTTP with basic authentication, images at
 * /vfs/<path> and /image/<encoded path> from the data file's folder, and Player.OnPlay and
 * Player.OnStop notifications on a TCP port when the active players in the file change. The file
 * is read again on every request, so editing it changes what is playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MediaCenter
{
    public class MediaCenterServer
    {
        /// <summary>
        /// For each library method: the data file's list, the id parameter and the answer's name.
        /// </summary>
        static readonly Dictionary<string, string[]> libraryMethods = new Dictionary<string, string[]>
        {
            { "VideoLibrary.GetMovieDetails", new[] { "movies", "movieid", "moviedetails" } },
            { "VideoLibrary.GetEpisodeDetails", new[] { "episodes", "episodeid", "episodedetails" } },
            { "VideoLibrary.GetTVShowDetails", new[] { "tvshows", "tvshowid", "tvshowdetails" } },
            { "AudioLibrary.GetSongDetails", new[] { "songs", "songid", "songdetails" } },
        };

        private string dataFile;
        private TcpListener http;
        private TcpListener tcp;
        private readonly List<TcpClient> listeners = new List<TcpClient>();
        private volatile bool running;

        public void Start(string dataFile, int httpPort, int jsonPort)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            // The listener binds to the loopback address only, whereas the real media center's web
            // server and JSON-RPC TCP port can accept connections from other machines.
            http = new TcpListener(IPAddress.Loopback, httpPort);
            http.Start();
            tcp = new TcpListener(IPAddress.Loopback, jsonPort);
            tcp.Start();
            running = true;
            StartThread(ServeHttp);
            StartThread(AcceptListeners);
            StartThread(WatchPlayers);
        }

        public void Stop()
        {
            running = false;
            http.Stop();
            tcp.Stop();
            lock (listeners)
            {
                listeners.ForEach(c => c.Close());
                listeners.Clear();
            }
        }

        static void StartThread(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads the data file, trying again for a moment while an editor still holds it or has
        /// written only part of it.
        /// </summary>
        JObject Load()
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return JObject.Parse(File.ReadAllText(dataFile));
                }
                catch (Exception x) when ((x is IOException || x is JsonReaderException) && attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        void ServeHttp()
        {
            while (running)
            {
                try
                {
                    TcpClient connection = http.AcceptTcpClient();
                    // A request still open when Stop closes the listener can no longer be answered.
                    StartThread(() => { try { Answer(connection); } catch (Exception) { } finally { connection.Close(); } });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads one HTTP request from the connection and answers it; the connection is closed after.
        /// </summary>
        void Answer(TcpClient connection)
        {
            NetworkStream stream = connection.GetStream();
            string[] requestLine = ReadLine(stream).Split(' ');
            string path = requestLine[1];
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }
            string header;
            byte[] body = new byte[headers.TryGetValue("Content-Length", out header) ? int.Parse(header) : 0];
            for (int read = 0; read < body.Length; )
            {
                int count = stream.Read(body, read, body.Length - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }

            int status = 200;
            string type = null;
            byte[] content = new byte[0];
            try
            {
                JObject data = Load();
                string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(data["user"] + ":" + data["password"]));
                if (!headers.TryGetValue("Authorization", out header) || header != expected)
                {
                    status = 401;
                }
                else if (path == "/jsonrpc")
                {
                    type = "application/json";
                    content = Encoding.UTF8.GetBytes(Call(data, JObject.Parse(Encoding.UTF8.GetString(body))).ToString(Formatting.None));
                }
                else if (path.StartsWith("/vfs/") || path.StartsWith("/image/"))
                {
                    string location = Uri.UnescapeDataString(path.Substring(path.IndexOf('/', 1) + 1));
                    // Only the file name of the requested location is kept and looked up in the
                    // data file's folder, unlike the real media center, which resolves the full
                    // path or image URL it is given.
                    string file = Path.Combine(Path.GetDirectoryName(dataFile), Path.GetFileName(location));
                    if (Path.GetFileName(location).Length > 0 && File.Exists(file))
                    {
                        // Every file is served as image/png whatever its actual format, where the
                        // real server sends a type matching the file.
                        type = "image/png";
                        content = File.ReadAllBytes(file);
                    }
                    else
                    {
                        status = 404;
                    }
                }
                else
                {
                    status = 404;
                }
            }
            catch (Exception x)
            {
                Console.WriteLine("Error answering " + path + " - " + x.Message);
                status = 500;
            }

            StringBuilder response = new StringBuilder();
            response.Append("HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : "Internal Server Error") + "\r\n");
            if (status == 401)
            {
                response.Append("WWW-Authenticate: Basic realm=\"media center\"\r\n");
            }
            if (type != null)
            {
                response.Append("Content-Type: " + type + "\r\n");
            }
            response.Append("Content-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            byte[] head = Encoding.ASCII.GetBytes(response.ToString());
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        /// <summary>
        /// Answers one JSON-RPC request from the data file.
        /// </summary>
        static JObject Call(JObject data, JObject request)
        {
            JObject reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"] };
            string method = (string)request["method"];
            JObject parameters = request["params"] as JObject ?? new JObject();
            JArray properties = parameters["properties"] as JArray ?? new JArray();
            JToken result = null;

            if (method == "Player.GetActivePlayers")
            {
                result = new JArray(data["players"].Select(p => new JObject { ["playerid"] = p["playerid"], ["type"] = p["type"] }));
            }
            else if (method == "Player.GetItem")
            {
                JToken player = data["players"].FirstOrDefault(p => (int)p["playerid"] == (int)parameters["playerid"]);
                if (player != null)
                {
                    JObject item = (JObject)player["item"];
                    string[] library = libraryMethods.Values.FirstOrDefault(m => m[1] == item["type"] + "id");
                    JObject record = library == null ? null : Find(data, library[0], library[1], (int?)item["id"] ?? 0);
                    JObject answer = Select(record ?? item, properties);
                    answer["id"] = item["id"] ?? 0;
                    answer["type"] = item["type"] ?? "unknown";
                    answer["label"] = (record ?? item)["label"] ?? "";
                    result = new JObject { ["item"] = answer };
                }
            }
            else if (method == "Application.GetProperties")
            {
                result = Select(data, properties);
            }
            else if (method == "XBMC.GetInfoLabels")
            {
                JObject labels = new JObject();
                foreach (JToken label in parameters["labels"] ?? new JArray())
                {
                    labels[(string)label] = data["labels"]?[(string)label] ?? "";
                }
                result = labels;
            }
            else if (libraryMethods.ContainsKey(method))
            {
                string[] library = libraryMethods[method];
                JObject record = Find(data, library[0], library[1], (int?)parameters[library[1]] ?? 0);
                if (record != null)
                {
                    JObject details = Select(record, properties);
                    details[library[1]] = record[library[1]];
                    details["label"] = record["label"] ?? "";
                    result = new JObject { [library[2]] = details };
                }
            }
            else
            {
                reply["error"] = new JObject { ["code"] = -32601, ["message"] = "Method not found." };
                return reply;
            }

            if (result == null)
            {
                reply["error"] = new JObject { ["code"] = -32602, ["message"] = "Invalid params." };
            }
            else
            {
                reply["result"] = result;
            }
            return reply;
        }

        static JObject Find(JObject data, string list, string idName, int id)
        {
            return (data[list] ?? new JArray()).OfType<JObject>().FirstOrDefault(r => (int?)r[idName] == id);
        }

        /// <summary>
        /// Copies the asked properties that the record holds.
        /// </summary>
        static JObject Select(JObject record, JArray properties)
        {
            JObject selected = new JObject();
            foreach (JToken property in properties)
            {
                if (record[(string)property] != null)
                {
                    selected[(string)property] = record[(string)property];
                }
            }
            return selected;
        }

        void AcceptListeners()
        {
            while (running)
            {
                try
                {
                    TcpClient client = tcp.AcceptTcpClient();
                    lock (listeners)
                    {
                        listeners.Add(client);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Twice a second compares the players in the file with the last seen ones: a player that
        /// went away gets Player.OnStop, a new or changed one Player.OnPlay.
        /// </summary>
        void WatchPlayers()
        {
            Dictionary<string, JToken> last = null;
            while (running)
            {
                try
                {
                    Dictionary<string, JToken> players = Load()["players"].ToDictionary(p => (string)p["playerid"], p => p["item"]);
                    if (last != null)
                    {
                        foreach (string id in last.Keys.Where(id => !players.ContainsKey(id)))
                        {
                            // The end flag is always false here, while the real media center sets
                            // it to true when playback ran to the end of the item.
                            Notify("Player.OnStop", new JObject { ["item"] = last[id], ["end"] = false });
                        }
                        foreach (string id in players.Keys.Where(id => !last.ContainsKey(id) || !JToken.DeepEquals(last[id], players[id])))
                        {
                            // Speed is always 1, whereas the real notification carries the
                            // player's actual speed.
                            Notify("Player.OnPlay", new JObject { ["item"] = players[id], ["player"] = new JObject { ["playerid"] = int.Parse(id), ["speed"] = 1 } });
                        }
                    }
                    last = players;
                }
                catch (Exception)
                {
                    // A file caught halfway through an edit is read again on the next pass.
                }
                Thread.Sleep(500);
            }
        }

        void Notify(string method, JObject data)
        {
            JObject notification = new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = new JObject { ["data"] = data, ["sender"] = "xbmc" } };
            byte[] bytes = Encoding.UTF8.GetBytes(notification.ToString(Formatting.None));
            Console.WriteLine("Sending " + method);
            lock (listeners)
            {
                foreach (TcpClient client in listeners.ToArray())
                {
                    try
                    {
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        listeners.Remove(client);
                        client.Close();
                    }
                }
            }
        }
    }
}
