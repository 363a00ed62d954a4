// Stand-in for the vendor's licence server (the address in BuildConfig.api). It listens on this
// machine only and answers every request, whatever it asks, with the JSON the program reads:
// {"code": "error", "message": "..."}. It never grants a licence.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceServer
{
    public static class Server
    {
        /// <summary>The message of every answer.</summary>
        public const string Refusal = "No licence can be granted here: this licence server is a stand-in";

        static readonly byte[] answer = Encoding.UTF8.GetBytes("{\"code\":\"error\",\"message\":\"" + Refusal + "\"}");

        /// <summary>Listens on the address (e.g. http://localhost:5077/) and answers on worker threads.</summary>
        public static HttpListener Start(string address)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true, Name = "LicenceServer" }.Start();
            return listener;
        }

        static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        static void Answer(HttpListenerContext context)
        {
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream)) reader.ReadToEnd();
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("licence server: " + e.Message);
            }
        }

        public static int Main(string[] args)
        {
            string address = Environment.GetEnvironmentVariable("LICENCE_API") ?? "http://localhost:5077/";
            try { Start(address); }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("licence server: cannot listen on " + address + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("licence server (stand-in) listening on " + address);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
