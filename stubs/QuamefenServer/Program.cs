// Small replacement for the upload web service: starts it on the prefix given.
using System;
using System.Threading;

namespace QuamefenServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: QuamefenServer.exe http://127.0.0.1:PORT/ <account> <password> <shared key>");
                return 1;
            }
            using (var service = new UploadService(args[0], args[1], args[2], args[3]))
            {
                service.Start();
                Console.WriteLine($"Listening on {args[0]}; Ctrl+C stops.");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
