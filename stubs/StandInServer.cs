// Shared by the stand-in servers under stubs/ (each project links this file): an HttpListener on
// one prefix that hands each request to the stand-in's Handle on the thread pool, the answer's
// sending, and the command line's options and console loop.
using System;
using System.Net;
using System.Threading;

namespace StandIns
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>The prefix listened at, ending with "/".</summary>
        protected readonly string prefix;

        protected StandInServer(string prefix)
        {
            this.prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            listener.Prefixes.Add(this.prefix);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Starts, writes the banner, and serves until Enter is pressed (or, without console input,
        /// until the process is stopped).
        /// </summary>
        public void Run(string banner)
        {
            Start();
            Console.WriteLine(banner);
            if (Console.IsInputRedirected)
                Thread.Sleep(Timeout.Infinite);
            else
                Console.ReadLine();
        }

        /// <summary>
        /// The value that follows the option (such as "--url") on the command line, or the default.
        /// </summary>
        public static string Option(string[] args, string option, string defaultValue)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == option)
                    return args[i + 1];
            }
            return defaultValue;
        }

        /// <summary>
        /// Sends the answer (with no content type when contentType is null) and closes it; a client
        /// that has gone away is let go.
        /// </summary>
        protected static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            try
            {
                context.Response.StatusCode = status;
                if (contentType != null)
                    context.Response.ContentType = contentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }

        /// <summary>Answers one request.</summary>
        protected abstract void Handle(HttpListenerContext context);
    }
}
