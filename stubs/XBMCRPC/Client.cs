/*
 * Replacement for the outside JSON-RPC client library of the media center, which no package
 * serves. It holds only what the plug-in calls: a client that posts JSON-RPC 2.0 requests over
 * HTTP with basic authentication and reads "result" into the response types, the method groups
 * the plug-in calls, and the image download.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace XBMCRPC
{
    /// <summary>
    /// Talks to the media center's HTTP server at http://host:port/jsonrpc.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Without a timeout: HttpClient starts its timeout timer on the caller's thread, and under
        /// mono a Thread.Abort of that thread (the plug-in's stopListening) corrupts the timer list.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Writes every enum, field sets included, as its JSON name.
        /// </summary>
        internal static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        private readonly string baseUrl;
        private readonly string authorization;
        private int requestId;

        /// <summary>
        /// Writes each request and answer to the console.
        /// </summary>
        public bool logtoconsole { get; set; }
        /// <summary>
        /// Appends each request and answer to XBMCRPC.log in the temporary folder; a line that
        /// cannot be written, as while another process writes the same file, is left out.
        /// </summary>
        public bool logtofile { get; set; }
        /// <summary>
        /// How many more times a request that fails over HTTP is sent before the error is thrown.
        /// </summary>
        public int retryCount { get; set; }

        public Methods.PlayerMethods Player { get; private set; }
        public Methods.ApplicationMethods Application { get; private set; }
        public Methods.XBMCMethods XBMC { get; private set; }
        public Methods.VideoLibraryMethods VideoLibrary { get; private set; }
        public Methods.AudioLibraryMethods AudioLibrary { get; private set; }
        public Methods12.VideoLibrary12Methods VideoLibrary12 { get; private set; }
        public Methods12.AudioLibrary12Methods AudioLibrary12 { get; private set; }

        public Client(string host, int port, string username, string password)
        {
            baseUrl = String.Format("http://{0}:{1}/", host, port);
            authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            Player = new Methods.PlayerMethods(this);
            Application = new Methods.ApplicationMethods(this);
            XBMC = new Methods.XBMCMethods(this);
            VideoLibrary = new Methods.VideoLibraryMethods(this);
            AudioLibrary = new Methods.AudioLibraryMethods(this);
            VideoLibrary12 = new Methods12.VideoLibrary12Methods(this);
            AudioLibrary12 = new Methods12.AudioLibrary12Methods(this);
        }

        /// <summary>
        /// Sends one JSON-RPC request and reads its result as T. An error answer throws at once;
        /// an HTTP failure is retried retryCount times and then thrown. The whole request runs on
        /// the thread pool and no async method starts on the caller's thread: a Thread.Abort of
        /// the waiting caller (the plug-in's stopListening) then lands neither inside the HTTP
        /// client nor in a task whose continuation would complete it a second time.
        /// </summary>
        internal Task<T> Invoke<T>(string method, object parameters)
        {
            return Task.Run(() => Request<T>(method, parameters));
        }

        private async Task<T> Request<T>(string method, object parameters)
        {
            JObject request = new JObject();
            request["jsonrpc"] = "2.0";
            request["method"] = method;
            if (parameters != null)
            {
                request["params"] = JObject.FromObject(parameters, serializer);
            }
            request["id"] = ++requestId;
            string body = request.ToString(Formatting.None);
            Log("request: " + body);

            string answer = null;
            for (int attempt = 0; answer == null; attempt++)
            {
                try
                {
                    HttpResponseMessage response = await Send(HttpMethod.Post, "jsonrpc", new StringContent(body, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                    answer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (HttpRequestException x)
                {
                    Log("failed: " + x.Message);
                    if (attempt >= retryCount)
                    {
                        throw;
                    }
                }
            }
            Log("answer: " + answer);

            JObject reply = JObject.Parse(answer);
            if (reply["error"] != null)
            {
                throw new InvalidOperationException(String.Format("{0} failed: {1}", method, reply["error"]["message"]));
            }
            return reply["result"].ToObject<T>(serializer);
        }

        /// <summary>
        /// Downloads the image at a location the media center reported, through its /image/ route.
        /// </summary>
        public async Task<Stream> GetImageStream(string location)
        {
            HttpResponseMessage response = await Send(HttpMethod.Get, "image/" + Uri.EscapeDataString(location), null).ConfigureAwait(false);
            MemoryStream image = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            return image;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, HttpContent content)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, baseUrl + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authorization);
            request.Content = content;
            HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return response;
        }

        private void Log(string text)
        {
            if (logtoconsole)
            {
                Console.WriteLine("XBMCRPC " + text);
            }
            if (logtofile)
            {
                lock (serializer)
                {
                    try
                    {
                        File.AppendAllText(Path.Combine(Path.GetTempPath(), "XBMCRPC.log"), DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
