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
            new Thread(() =>
            {
                byte[] answer = Encoding.UTF8.GetBytes("Abgelaufen");
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerResponse response = listener.GetContext().Response;
                        response.OutputStream.Write(answer, 0, answer.Length);
                        response.Close();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Lizenzserver-Stand-in auf " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
