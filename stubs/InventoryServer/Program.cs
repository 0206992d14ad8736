// Stand-in for the real inventory server (not part of this project): starts InventoryServer on
// 127.0.0.1 with one Admin account and no other data.
using System;
using System.Threading;

namespace StubInventory
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: InventoryServer.exe ADMIN_NAME ADMIN_PASSWORD [PORT] [API_KEY]");
                return 2;
            }

            int port = args.Length > 2 ? int.Parse(args[2]) : 8080;
            string key = args.Length > 3 ? args[3] : "nexus-dev-key";

            var server = new InventoryServer(port, key, args[0], args[1]);
            server.Start();
            Console.WriteLine($"Inventory stand-in listening on http://127.0.0.1:{port}/api/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
