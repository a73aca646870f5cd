// The web stand-ins' entry point:
//   WebServers.exe douyin <address> <port> <server.pfx> <pfx password> <coupons.json>
//   WebServers.exe images <address> <port> <folder>
using System.Security.Cryptography.X509Certificates;

namespace WebServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args[0] == "douyin")
                Http.Serve(args[1], int.Parse(args[2]), new X509Certificate2(args[3], args[4]), new Douyin(args[5]).Handle);
            else
                Http.Serve(args[1], int.Parse(args[2]), null, new Images(args[3]).Handle);
        }
    }
}
