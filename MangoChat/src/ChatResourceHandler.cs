/*
 * Serves resources embedded in the assembly over HTTP. With an "r" query value it streams that one
 * manifest resource, using a MIME type chosen by "t". Otherwise it builds one JavaScript bundle
 * from the serialized chat configuration, the parsed templates and a fixed list of script
 * resources. The bundle is gzip-compressed when the client accepts gzip, stored in the ASP.NET
 * cache under a key made from "v" and the compression flag, and served from there afterwards.
 * ProcessRequest stores the request context in a field that the writer methods read, so it must be
 * set before they run.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Threading;
using System.Text;
using System.Reflection;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace MangoChat
{
    public class ChatResourceHandler : IHttpHandler
    {
        /// <summary>
        /// Used three ways: as the HTTP Expires offset, as max-age, and as the sliding expiry of
        /// the cached bundle.
        /// </summary>
        private static readonly TimeSpan CACHE_DURATION = TimeSpan.FromDays(30);

        /// <summary>
        /// Set per request in ProcessRequest and read by WriteResource, WriteFromCache and
        /// WriteBytes.
        /// </summary>
        private HttpContext context;

        /// <summary>
        /// Static, so it is shared by every handler instance in the application domain and, once
        /// true, stays true.
        /// </summary>
        private static bool CheckedForUpdates = false;

        /// <summary>
        /// Maps the "t" query value to the response MIME type; any value not added here makes the
        /// lookup in WriteResource throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> ContentTypes = new Dictionary<string, string>();

        static ChatResourceHandler() { }

        public ChatResourceHandler()
        {
            ContentTypes.Add("1", "text/css");
            ContentTypes.Add("2", "image/png");
            ContentTypes.Add("3", "audio/mpeg");
            ContentTypes.Add("4", "application/x-shockwave-flash");
        }

        private static string GetResourceContents(string resourceName)
        {
            // Reads the whole resource as text; StreamReader decodes it as UTF-8 unless a byte
            // order mark says otherwise.
            using (Stream stream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] GetResourceBytes(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                return bytes;
            }
        }

        private void WriteResource()
        {
            // A full manifest name such as "MangoChat.Resources.Images.nophoto.jpg", as built by
            // the default configuration URLs.
            string resourceName = context.Request["r"];

            string type = context.Request["t"];
            if (type == null)
            {
                type = "2"; //default value is png image
            }

            byte[] resourceBytes = ChatResourceHandler.GetResourceBytes(resourceName);

            HttpResponse response = context.Response;
            // The length of the raw bytes, since single resources are never compressed.
            response.AppendHeader("Content-Length", resourceBytes.Length.ToString());
            response.ContentType = ContentTypes[type];
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetExpires(DateTime.Now.Add(CACHE_DURATION));
            context.Response.Cache.SetMaxAge(CACHE_DURATION);
            response.OutputStream.Write(resourceBytes, 0, resourceBytes.Length);
            response.Flush();
        }

        private void CheckForUpdates()
        {
            if (!CheckedForUpdates)
            {
                CheckedForUpdates = true;

                // Reads HttpContext.Current rather than the field, because ProcessRequest calls
                // this before the field is assigned.
                string url = HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request.Url.ToString());
                string version = HttpContext.Current.Server.UrlEncode(Assembly.GetExecutingAssembly().GetName().Version.ToString());
                string product = "p"; // "t" means MangoChat-Trial
                product = "t";

                // The query carries the encoded page URL, the assembly version and the product
                // code.
                HttpWebRequest updateRequest = (HttpWebRequest)HttpWebRequest.Create(
                    "http://www.chatvendor.example/checkforupdates.ashx?a=" + url + "&v=" + version + "&t=" + product);

                // The request runs on a pool thread so the response is not delayed, and any error
                // it raises is swallowed.
                ThreadPool.QueueUserWorkItem(r =>
                {
                    try
                    {
                        updateRequest.GetResponse().Close();
                    }
                    catch { }
                });
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            //Check for updated version of MangoChat
            CheckForUpdates();

            this.context = context;

            HttpRequest request = context.Request;

            // A non-empty "r" means a single resource; the bundle path below is skipped.
            if (!String.IsNullOrEmpty(request["r"]))
            {
                WriteResource();
                return;
            }

            // "v" only partitions the cache; the bundle content does not depend on it.
            string version = request["v"] ?? string.Empty;

            bool canGZip = CanGZip(context.Request);
            if (WriteFromCache(version, canGZip))
            {
                return;
            }


            using (MemoryStream originalStream = new MemoryStream(8092))
            {
                // The gzip stream must be closed by this using before ToArray, or its buffered
                // data and trailer are missing. Closing it also closes originalStream, and ToArray
                // still works on a closed MemoryStream.
                using (Stream ostream = canGZip ? (Stream)new System.IO.Compression.GZipStream(originalStream, System.IO.Compression.CompressionMode.Compress) : originalStream)
                {
                    //JavaScript file path order
                    string[] paths ={
                                         "jquery-1.7.1.min.js",
                                         "jquery-ui-1.8.17.custom.min.js",
                                         "jquery.cookie.js",
                                         "jquery.dateFormat-1.0.js",
                                         "jquery.json-2.3.min.js",
                                         "jquery.tmpl.js",
                                         "jquery.emoticons.js",
                                         "soundmanager2.js",
                                         "mangochatclient.js",
                                         "mangochatui.js",
                                         "mangoclient.js"
                                     };



                    // The bundle is assembled as config declaration, then templates declaration,
                    // then each script in the order of the paths array.
                    StringBuilder sb = new StringBuilder();


                    // The configuration is baked into the cached bundle, so changes to it made
                    // later reach clients only after the entry expires or a new "v" is requested.
                    var configJsonString = JsonConvert.SerializeObject(ChatService.ChatConfig);
                    configJsonString = string.Format("\nvar MangoChatConfig = {0};\n", configJsonString);
                    sb.Append(configJsonString);

                    var templateJsonString = string.Format("\nvar MangoChatTemplates = {0};\n", GetTemplatesJson());
                    sb.Append(templateJsonString);

                    // Every listed name must exist as an embedded resource under the Scripts
                    // namespace, or reading it fails and no bundle is produced.
                    foreach (string path in paths)
                    {
                        string resourcePath = "MangoChat.Resources.Scripts." + path;
                        string content = GetResourceContents(resourcePath);
                        sb.Append(content);
                    }


                    var logic = sb.ToString();

                    // Writes through the gzip stream when compression is on, so the stored bytes
                    // match the flag in the cache key.
                    byte[] bytes = Encoding.UTF8.GetBytes(logic);
                    ostream.Write(bytes, 0, bytes.Length);
                }
                byte[] data = originalStream.ToArray();
                // Sliding expiry with no absolute expiry keeps a bundle cached while it is still
                // requested at least once every thirty days.
                context.Cache.Insert(
                    GetCacheKey(version, canGZip),
                    data,
                    null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration,
                    CACHE_DURATION
                );
                // The Content-Length that WriteBytes sets is the size of these stored bytes, which
                // is the compressed size when gzip is used.
                WriteBytes(data, canGZip);
            }
        }

        private string GetTemplatesJson()
        {
            // Entries are separated by "####" and empty entries are dropped; for example
            // "####chat----<div/>" yields the single entry "chat----<div/>".
            var allTemplates = GetResourceContents("MangoChat.Resources.Templates.Templates.txt").Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries);

            var templates = new Dictionary<string, string>();

            foreach (var templateString in allTemplates)
            {
                var idAndTemplate = templateString.Split(new string[] { "----" }, StringSplitOptions.RemoveEmptyEntries);
                // Each entry needs an id and a template split by "----". That entry gives
                // {"chat":"<div/>"}, and any piece after the second is ignored. A missing template
                // throws IndexOutOfRangeException, and a duplicate id makes Add throw
                // ArgumentException.
                templates.Add(idAndTemplate[0].Trim(), idAndTemplate[1].Trim());
            }

            return JsonConvert.SerializeObject(templates);
        }

        private bool WriteFromCache(string version, bool isCompressed)
        {
            byte[] data = context.Cache[GetCacheKey(version, isCompressed)] as byte[];
            // A missing entry makes the caller build the bundle and insert it again.
            if (data == null || data.Length == 0)
            {
                return false;
            }
            WriteBytes(data, isCompressed);
            return true;
        }

        private void WriteBytes(byte[] bytes, bool isCompressed)
        {
            HttpResponse response = context.Response;
            response.AppendHeader("Content-Length", bytes.Length.ToString());
            response.ContentType = "application/x-javascript";
            if (isCompressed)
            {
                // Only sent when the bytes really are gzip data, which the cache key guarantees
                // for cached entries.
                response.AppendHeader("Content-Encoding", "gzip");
            }
            // Caches keep the plain and the compressed bundle apart.
            response.AppendHeader("Vary", "Accept-Encoding");
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetExpires(DateTime.Now.Add(CACHE_DURATION));
            context.Response.Cache.SetMaxAge(CACHE_DURATION);
            response.ContentEncoding = Encoding.UTF8;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Flush();
        }

        private bool CanGZip(HttpRequest request)
        {
            // A plain substring test: any header naming gzip selects the compressed bundle.
            string acceptEncoding = request.Headers["Accept-Encoding"];
            if (!string.IsNullOrEmpty(acceptEncoding) &&
                 acceptEncoding.Contains("gzip"))
                return true;
            return false;
        }

        private string GetCacheKey(string version, bool isCompressed)
        {
            // For example, version "3" with gzip gives "HttpCombiner..3.True", so plain and
            // compressed bundles of one version are stored separately.
            return "HttpCombiner.." + version + "." + isCompressed.ToString();
        }

        /// <summary>
        /// Not reusable: the context field belongs to one request, and requests served at once by a
        /// shared instance would write into each other's responses.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

    }
}
