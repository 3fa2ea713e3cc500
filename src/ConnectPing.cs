using System;
using System.Net.NetworkInformation;
namespace ZENDENO.DataActivity
{
    public class ConnectPing
    {
        /// <summary>
        /// Sends one ICMP echo, waiting at most the given milliseconds, and returns true only on
        /// Success.
        /// </summary>
        public static bool TestNetConnection(string ipAddress, int milliseconds)
        {
            Ping request = new Ping();
            PingReply result = null;
            try
            {
                result = request.Send(ipAddress, milliseconds);
            }
            catch (SystemException sex)
            {
                Console.WriteLine(sex.ToString());
                return false;
            }
            finally
            {
                request.Dispose();
            }

            return result != null && result.Status == IPStatus.Success;
        }
    }
}
