// Stand-in for the EmbedIO 2.x web server (Unosquare.Labs.EmbedIO, not served): static files and Web API controllers over HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO.Modules;

namespace Unosquare.Labs.EmbedIO
{
    /// <summary>
    /// Holds HttpVerbs, as Constants.HttpVerbs.Get names it.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Only Get is defined in this stub, unlike EmbedIO, whose HttpVerbs also has Post, Put,
        /// Delete, Options and others, so a handler can only be declared for GET.
        /// </summary>
        public enum HttpVerbs { Get }
    }

    public interface IHttpContext
    {
        HttpListenerRequest Request { get; }
        HttpListenerResponse Response { get; }
    }

    public interface IWebModule
    {
        /// <summary>
        /// Answers the request and returns true, or returns false to leave it to the next module.
        /// </summary>
        Task<bool> HandleRequestAsync(IHttpContext context);
    }

    internal class HttpContext : IHttpContext
    {
        private readonly HttpListenerContext context;

        internal HttpContext(HttpListenerContext context) => this.context = context;

        public HttpListenerRequest Request => context.Request;
        public HttpListenerResponse Response => context.Response;
    }

    /// <summary>
    /// Serves its modules at one URL prefix (http://localhost:6969) until the token is cancelled.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        internal readonly List<IWebModule> modules = new List<IWebModule>();
        internal bool corsEnabled;

        public WebServer(string urlPrefix) => listener.Prefixes.Add(urlPrefix.TrimEnd('/') + "/");

        public void RegisterModule(IWebModule module) => modules.Add(module);

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested || !listener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Answer(new HttpContext(context)));
                }
            }
        }

        private async Task Answer(IHttpContext context)
        {
            try
            {
                if (corsEnabled)
                {
                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                    context.Response.AddHeader("Access-Control-Allow-Headers", "*");
                    context.Response.AddHeader("Access-Control-Allow-Methods", "*");
                    if (context.Request.HttpMethod == "OPTIONS")
                        return;
                }
                foreach (IWebModule module in modules)
                {
                    if (await module.HandleRequestAsync(context))
                        return;
                }
                context.Response.StatusCode = 404;
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    public static class WebServerExtensions
    {
        /// <summary>
        /// Lets pages of any origin call the server.
        /// </summary>
        public static WebServer EnableCors(this WebServer server)
        {
            server.corsEnabled = true;
            return server;
        }

        public static WebServer WithWebApiController<T>(this WebServer server) where T : WebApiController
        {
            server.RegisterModule(new WebApiModule(typeof(T)));
            return server;
        }
    }
}

namespace Unosquare.Labs.EmbedIO.Modules
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebApiHandlerAttribute : Attribute
    {
        public Constants.HttpVerbs Verb { get; }
        public string Route { get; }

        public WebApiHandlerAttribute(Constants.HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }
    }

    public abstract class WebApiController
    {
        protected WebApiController(IHttpContext context) => HttpContext = context;

        public IHttpContext HttpContext { get; }

        /// <summary>
        /// Sends the stream's bytes as the answer.
        /// </summary>
        public async Task<bool> BinaryResponseAsync(Stream buffer)
        {
            HttpContext.Response.ContentType = "application/octet-stream";
            HttpContext.Response.ContentLength64 = buffer.Length;
            await buffer.CopyToAsync(HttpContext.Response.OutputStream);
            return true;
        }
    }

    /// <summary>
    /// Calls the controller method whose route matches the path; a {name} part of the route is
    /// passed as the method's argument of that name.
    /// </summary>
    internal class WebApiModule : IWebModule
    {
        private readonly Type controllerType;

        internal WebApiModule(Type controllerType) => this.controllerType = controllerType;

        public async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            foreach (MethodInfo method in controllerType.GetMethods())
            {
                var handler = method.GetCustomAttribute<WebApiHandlerAttribute>();
                if (handler == null || !string.Equals(handler.Verb.ToString(), context.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                    continue;
                Match match = Regex.Match(context.Request.Url.AbsolutePath, "^" + Regex.Replace(handler.Route, @"\{(\w+)\}", "(?<$1>[^/]+)") + "$");
                if (!match.Success)
                    continue;
                object controller = Activator.CreateInstance(controllerType, context);
                // Each argument is passed as the unescaped text of its route part, and as "" for a
                // parameter with no such part. A method with a parameter that is not a string
                // fails here, unlike EmbedIO, which converts the text to the parameter's type.
                object[] arguments = method.GetParameters().Select(p => (object)Uri.UnescapeDataString(match.Groups[p.Name].Value)).ToArray();
                return await (Task<bool>)method.Invoke(controller, arguments);
            }
            return false;
        }
    }

    /// <summary>
    /// Serves the files under a folder, index.html for a folder, with the given extra headers.
    /// </summary>
    public class StaticFilesModule : IWebModule
    {
        private static readonly Dictionary<string, string> contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".js", "application/javascript" }, { ".css", "text/css" },
            { ".m3u8", "application/vnd.apple.mpegurl" }, { ".ts", "video/mp2t" }, { ".mp4", "video/mp4" }, { ".m4s", "video/iso.segment" }
        };
        private readonly string fileSystemPath;
        private readonly Dictionary<string, string> headers;

        public StaticFilesModule(string fileSystemPath, Dictionary<string, string> headers)
        {
            if (!Directory.Exists(fileSystemPath))
                throw new ArgumentException("Path '" + fileSystemPath + "' does not exist.", nameof(fileSystemPath));
            this.fileSystemPath = Path.GetFullPath(fileSystemPath);
            this.headers = headers;
        }

        public async Task<bool> HandleRequestAsync(IHttpContext context)
        {
            string path = Path.GetFullPath(Path.Combine(fileSystemPath, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            if (Directory.Exists(path))
                path = Path.Combine(path, "index.html");
            if (!path.StartsWith(fileSystemPath) || !File.Exists(path))
                return false;
            foreach (var header in headers)
                context.Response.AddHeader(header.Key, header.Value);
            // Only the seven extensions listed above get their own type in this stub, and any
            // other file goes out as application/octet-stream, unlike EmbedIO, which has a much
            // larger MIME table.
            context.Response.ContentType = contentTypes.TryGetValue(Path.GetExtension(path), out string type) ? type : "application/octet-stream";
            using (FileStream file = File.OpenRead(path))
            {
                context.Response.ContentLength64 = file.Length;
                // The whole file is sent every time: a Range header is ignored and no 206 answer
                // is given, unlike EmbedIO's static files module, which serves partial content.
                await file.CopyToAsync(context.Response.OutputStream);
            }
            return true;
        }
    }
}
