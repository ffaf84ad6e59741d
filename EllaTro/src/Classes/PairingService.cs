using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace EllaTro.Classes
{
    public class PairingService
    {
        public string GetConnectionPayload()
        {
            var config = ConfigManager.Config.Agent;
            var host = GetLocalAddress();
            return $"ellatro://connect?host={host}&port={config.Port}";
        }

        /// <summary>
        /// Picks the first IPv4 address of the host's DNS entry that is not loopback. Any failure,
        /// including finding no such address, gives loopback, which only this machine can reach.
        /// </summary>
        public static string GetLocalAddress()
        {
            try
            {
                return Dns.GetHostEntry(Dns.GetHostName())
                    .AddressList
                    .First(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x))
                    .ToString();
            }
            catch
            {
                return "127.0.0.1";
            }
        }
    }
}
