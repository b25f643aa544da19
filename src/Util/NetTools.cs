/*
 * Tells whether a host can be reached by sending a single ping, after first checking that some
 * network interface is up. It returns false for an empty host name, no network, a reply other than
 * Success, or a PingException.
 */
using System.Text;
using System.Net.NetworkInformation;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Util
{
    internal class NetTools
    {
        public static bool IsInternetAvailable(string domainName)
        {
            if (string.IsNullOrEmpty(domainName))
            {
                return false;
            }
            //Detect if the machine connect to the internet.
            bool isReachable = false;
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);

                // Wait 120 milliseconds for a reply.
                int timeout = 120;

                try
                {
                    // Sends a 32-byte payload with DontFragment set and waits 120 ms. Any other
                    // status, such as TimedOut, leaves the result false.
                    PingReply reply = pingSender.Send(domainName, timeout, buffer, options);
                    if (reply.Status == IPStatus.Success)
                    {
                        isReachable = true;
                    }
                }
                catch (PingException pex)
                {
                    EventLogger.WriteError("A Ping to patches.example failed. Error message: " + pex.Message);
                }
                finally
                {
                    // Disposing in finally releases the Ping object whether or not Send threw.
                    pingSender.Dispose();
                }

            }

            return isReachable;

        }
    }
}
