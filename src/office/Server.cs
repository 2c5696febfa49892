/*
 * Runs a localhost HTTP server for the parts browser: startServer registers the prefix, starts the
 * listener and launches run on a background thread, which answers each request with the page
 * SimpleBrowser builds for the unescaped path, or a 404 page when that is null.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using NLog;

namespace com.brivilor.office
{
    /// <summary>
    /// The local web server of the parts browser, on http://localhost:PORT/ only.
    /// </summary>
    public class Server
    {
        private static Logger MyLogger = LogManager.GetLogger("Server");

        private HttpListener listener = new HttpListener();

        /// <summary>
        /// Starts listening on the port, and answering on a background thread; throws when the port
        /// can't be had.
        /// </summary>
        public static Server startServer(int port)
        {
            Server server = new Server();
            server.listener.Prefixes.Add("http://localhost:" + port + "/");
            server.listener.Start();
            // IsBackground keeps this thread from holding the process open.
            new Thread(server.run) { IsBackground = true }.Start();
            return server;
        }

        private void run()
        {
            while (listener.IsListening)
            {
                // GetContext blocks until a request arrives, so requests are answered one at a
                // time.
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string html = SimpleBrowser.getPage(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
                    context.Response.StatusCode = html == null ? 404 : 200;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    byte[] bytes = Encoding.UTF8.GetBytes(html ?? Util.page("Not found", "Not found"));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    MyLogger.Error(e, "Could not answer " + context.Request.Url);
                    context.Response.StatusCode = 500;
                }
                // Close runs after both the answer and the error path, so each request's response
                // is ended.
                context.Response.Close();
            }
        }
    }
}
