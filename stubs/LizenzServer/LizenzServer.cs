// Stand-in for the licence server, which can't be had here. It listens on the loopback address
// that it is started with and answers every request with Abgelaufen: it always refuses.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace de.BrileTia.Stubs
{
    public static class LizenzServer
    {
        /// <summary>
        /// Starts answering on the address, for example http://127.0.0.1:8765/; Stop ends it.
        /// </summary>
        public static HttpListener Start(string address)
        {
            var listener = new HttpListener { Prefixes = { address } };
            listener.Start();
            listener.BeginGetContext(Answer, listener);
            return listener;
        }

        private static void Answer(IAsyncResult request)
        {
            var listener = (HttpListener)request.AsyncState;
            try
            {
                HttpListenerResponse response = listener.EndGetContext(request).Response;
                listener.BeginGetContext(Answer, listener);
                byte[] answer = Encoding.UTF8.GetBytes("Abgelaufen");
                response.OutputStream.Write(answer, 0, answer.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The listener was stopped, or the request broke off.
            }
        }

        private static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Lizenzserver-Stand-in auf " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
