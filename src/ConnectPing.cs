using System;
using System.Net.NetworkInformation;
namespace ZENDENO.DataActivity
{
    public class ConnectPing
    {
        /// <summary>
        /// Sends one ICMP echo and returns true only on Success. millionSecond is its timeout in
        /// milliseconds.
        /// </summary>
        public static bool TestNetConnection(string ipAddress, int millionSecond)
        {
            Ping request = new Ping();
            PingReply result = null;
            try
            {
                result = request.Send(ipAddress, millionSecond);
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

            return (result != null && result.Status == IPStatus.Success) ? true : false;
        }
    }
}
