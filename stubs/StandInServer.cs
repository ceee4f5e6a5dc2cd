// Shared by the stand-in servers under stubs/ (each project links this file): an HttpListener on
// one prefix that hands each request to the stand-in's Handle on the thread pool.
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

        /// <summary>Answers one request.</summary>
        protected abstract void Handle(HttpListenerContext context);
    }
}
