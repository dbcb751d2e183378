// Stand-in for Nancy, Nancy.Extensions and Nancy.Hosting.Self (not served by the package registry):
// a small working replacement over System.Net.HttpListener with only the members sealClient calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Nancy
{
    public interface IRootPathProvider
    {
        string GetRootPath();
    }

    public class HttpFile
    {
        public string Name { get; set; }
        public Stream Value { get; set; }
    }

    public class Request
    {
        public Stream Body { get; set; }
        public IEnumerable<HttpFile> Files { get; set; }
    }

    public class Response
    {
        public IDictionary<string, string> Headers = new Dictionary<string, string>();

        public Response WithHeader(string name, string value)
        {
            Headers[name] = value;
            return this;
        }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
    }

    public class AfterPipeline
    {
        internal readonly List<Action<NancyContext>> Items = new List<Action<NancyContext>>();

        public void AddItemToEndOfPipeline(Action<NancyContext> item)
        {
            Items.Add(item);
        }
    }

    public class RouteBuilder
    {
        private readonly NancyModule module;
        private readonly string method;

        public RouteBuilder(NancyModule module, string method)
        {
            this.module = module;
            this.method = method;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { module.Routes[method + " " + NancyModule.JoinPath(module.ModulePath, path)] = value; }
        }
    }

    public abstract class NancyModule
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> Routes =
            new Dictionary<string, Func<dynamic, dynamic>>(StringComparer.OrdinalIgnoreCase);

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath;
            Get = new RouteBuilder(this, "GET");
            Post = new RouteBuilder(this, "POST");
            After = new AfterPipeline();
        }

        public string ModulePath { get; private set; }
        public RouteBuilder Get { get; private set; }
        public RouteBuilder Post { get; private set; }
        public AfterPipeline After { get; private set; }
        public NancyContext Context { get; set; }
        public Request Request { get { return Context.Request; } }

        internal static string JoinPath(string modulePath, string path)
        {
            string joined = "/" + (modulePath ?? "").Trim('/') + "/" + (path ?? "").Trim('/');
            while (joined.Contains("//"))
            {
                joined = joined.Replace("//", "/");
            }
            return joined.Length > 1 ? joined.TrimEnd('/') : joined;
        }
    }
}

namespace Nancy.Extensions
{
    public static class StreamExtensions
    {
        public static string AsString(this Stream stream)
        {
            stream.Position = 0;
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; }
    }

    /// <summary>
    /// Serves every NancyModule of the loaded assemblies, one request at a time and a new module for
    /// each, and GETs that no route takes from the folder of the program's IRootPathProvider.
    /// </summary>
    public class NancyHost
    {
        private readonly Uri[] baseUris;
        private HttpListener listener;
        private Thread worker;
        private List<NancyModule> modules;
        private string rootPath;

        public NancyHost(params Uri[] baseUris) : this(new HostConfiguration(), baseUris) { }

        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            // The configuration is ignored, so no URL reservation is ever created, unlike Nancy,
            // which creates one when CreateAutomatically is set.
            this.baseUris = baseUris;
        }

        public void Start()
        {
            List<Type> types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract).ToList();
            modules = types.Where(t => typeof(NancyModule).IsAssignableFrom(t))
                .Select(t => (NancyModule)Activator.CreateInstance(t)).ToList();
            Type rootType = types.FirstOrDefault(t => typeof(IRootPathProvider).IsAssignableFrom(t));
            rootPath = rootType == null ? null : ((IRootPathProvider)Activator.CreateInstance(rootType)).GetRootPath();

            listener = new HttpListener();
            foreach (Uri uri in baseUris)
            {
                listener.Prefixes.Add(uri.Scheme + "://" + uri.Host + ":" + uri.Port + "/");
            }
            listener.Start();
            HttpListener current = listener;
            worker = new Thread(() => Serve(current)) { IsBackground = true, Name = "NancyHost" };
            worker.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Requests are served one at a time on this single thread, where Nancy can handle them
        /// concurrently.
        /// </summary>
        private void Serve(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext http;
                try
                {
                    http = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(http);
                }
                catch (Exception e)
                {
                    Write(http.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Handle(HttpListenerContext http)
        {
            string path = http.Request.Url.AbsolutePath;
            string key = http.Request.HttpMethod + " " + NancyModule.JoinPath("", path);
            MemoryStream body = new MemoryStream();
            http.Request.InputStream.CopyTo(body);
            Request request = new Request
            {
                Body = body,
                Files = Multipart.Parse(http.Request.ContentType, body.ToArray())
            };
            foreach (NancyModule registered in modules)
            {
                // Only an exact method and path match a route here; Nancy also matches route
                // templates with captured segments.
                if (!registered.Routes.ContainsKey(key))
                {
                    continue;
                }
                // As Nancy does, each request gets a new instance of the module that routes it.
                NancyModule module = (NancyModule)Activator.CreateInstance(registered.GetType());
                Func<dynamic, dynamic> handler = module.Routes[key];
                NancyContext context = new NancyContext { Request = request, Response = new Response() };
                module.Context = context;
                // The handler always gets null, where Nancy passes the parameters captured from
                // the route.
                object result = handler(null);
                foreach (Action<NancyContext> item in module.After.Items)
                {
                    item(context);
                }
                foreach (KeyValuePair<string, string> header in context.Response.Headers)
                {
                    http.Response.Headers[header.Key] = header.Value;
                }
                // Whatever the handler returns is written as text/html with status 200, unlike
                // Nancy, which turns a returned status code or Response into its own status,
                // headers and body.
                Write(http.Response, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Convert.ToString(result)));
                return;
            }
            string file = http.Request.HttpMethod == "GET" ? StaticFile(path) : null;
            if (file != null)
            {
                Write(http.Response, 200, MimeType(file), File.ReadAllBytes(file));
                return;
            }
            Write(http.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
        }

        private string StaticFile(string urlPath)
        {
            if (rootPath == null)
            {
                return null;
            }
            string root = Path.GetFullPath(rootPath.Replace('\\', '/')).TrimEnd('/') + "/";
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(urlPath).TrimStart('/')));
            return file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file) ? file : null;
        }

        private static string MimeType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".bmp": return "image/bmp";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }

    /// <summary>multipart/form-data: each part with a file name becomes an HttpFile.</summary>
    internal static class Multipart
    {
        public static List<HttpFile> Parse(string contentType, byte[] body)
        {
            List<HttpFile> files = new List<HttpFile>();
            if (contentType == null || !contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return files;
            }
            string boundary = contentType.Split(';').Select(s => s.Trim())
                .First(s => s.StartsWith("boundary=")).Substring(9).Trim('"');
            Encoding latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(body);
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headerEnd);
                string fileName = Attribute(headers, "filename");
                if (fileName == null)
                {
                    continue;
                }
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                {
                    content = content.Substring(0, content.Length - 2);
                }
                files.Add(new HttpFile
                {
                    Name = Encoding.UTF8.GetString(latin1.GetBytes(fileName)),
                    Value = new MemoryStream(latin1.GetBytes(content))
                });
            }
            return files;
        }

        private static string Attribute(string headers, string name)
        {
            Match match = Regex.Match(headers, "(?:^|;)\\s*" + name + "=\"?([^\";\r\n]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
