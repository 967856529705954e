// Stand-in for the app's own server (a plain stand-in, not the real service): see Server.cs.
using System;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        /// <summary>
        /// Server.exe &lt;port&gt; &lt;data folder&gt;: serves on 127.0.0.1 until it is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Server.exe <port> <data folder>");
                return 1;
            }

            using (var server = Server.Start(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Stub server listening on " + server.Url + " with data from " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
