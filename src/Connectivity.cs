/*
 * Static helpers that test network state through Android's ConnectivityManager and check whether a
 * server answers over HTTP or TCP. Each IsConnectedVia method needs an active, connected network
 * of one transport type. IsReachable is the check Assets runs before an upload: it opens a TCP
 * connection to the host and port of a URL with a timeout. In the three reachability checks,
 * connection failures are caught and reported as false.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Java.Net;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace talleto.Droid
{
    public static class Connectivity
    {
        public static NetworkInfo GetCurrentNetworkInfo(Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // ActiveNetworkInfo is null when there is no active network.
            return connectivityManager.ActiveNetworkInfo;
        }

        public static bool IsConnectedtoNetwork(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // Null check first, so a missing network gives false instead of an exception.
            return (connectivityManager.ActiveNetworkInfo != null && connectivityManager.ActiveNetworkInfo.IsConnected);
        }

        public static bool IsConnectedViaWifi(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            return (connectivityManager.ActiveNetworkInfo != null &&
                connectivityManager.ActiveNetworkInfo.IsConnected &&
                connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Wifi);
        }

        public static bool IsConnectedViaMobile(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            return (connectivityManager.ActiveNetworkInfo != null &&
                connectivityManager.ActiveNetworkInfo.IsConnected &&
                connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Mobile);
        }

        public static bool IsConnectedViaLan(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            return (connectivityManager.ActiveNetworkInfo != null &&
                connectivityManager.ActiveNetworkInfo.IsConnected &&
                connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Ethernet);
        }

        public static bool IsConnectedViaVpn(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            return (connectivityManager.ActiveNetworkInfo != null &&
                connectivityManager.ActiveNetworkInfo.IsConnected &&
                connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Vpn);
        }

        public static string NetworkType(Context context)
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // No active network gives null, which has no TypeName.
            if (connectivityManager.ActiveNetworkInfo == null)
            {
                return "Keine Netzwerkverbindung vorhanden.";
            }
            return "Aktiver Netzwerktyp: " + connectivityManager.ActiveNetworkInfo.TypeName + ".";
        }

        /// <summary>
        /// Does nothing and returns false without a connected network; otherwise opens an HTTP
        /// connection on a task and blocks with Wait, and any exception from the task is swallowed.
        /// </summary>
        public static bool IsHostReachable(Context context, string pHost, int pTimeoutInMilliseconds)
        {
            Boolean isConnected = false;

            if (IsConnectedtoNetwork(context))
            {
                try
                {
                    Task.Factory.StartNew(() =>
                    {
                        HttpURLConnection huc = (HttpURLConnection)new URL(pHost).OpenConnection();
                        huc.SetRequestProperty("User-Agent", "Android Application");
                        huc.SetRequestProperty("Connection", "close");
                        // Connect timeout in milliseconds, unlike IsReachable, which takes
                        // seconds.
                        huc.ConnectTimeout = pTimeoutInMilliseconds;
                        huc.Connect();
                        isConnected = huc.ResponseCode == HttpStatus.Ok;
                        isConnected = true;
                    }).Wait();

                }
                catch (Exception)
                {
                }
            }

            return isConnected;
        }

        public static bool PingHost(string _HostURI, int _PortNumber)
        {
            try
            {
                // The constructor connects synchronously; reaching the next line means the
                // connection succeeded.
                TcpClient client = new TcpClient(_HostURI, _PortNumber);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsReachable(string pURL, int pTimeOutSeconds = 3)
        {
            // Null or empty URL gives false without any network access.
            if (String.IsNullOrEmpty(pURL))
            {
                return false;
            }

            // A malformed URL throws here, outside the try below.
            Uri uri = new Uri(pURL);
            bool connected = false;

            using (var tcpClient = new TcpClient())
            {
                // Seconds converted to milliseconds, for example 3 becomes 3000; these limits
                // apply to send and receive, while the connect wait is set on the WaitOne call.
                tcpClient.ReceiveTimeout = pTimeOutSeconds * 1000;
                tcpClient.SendTimeout = pTimeOutSeconds * 1000;

                try
                {
                    var result = tcpClient.BeginConnect(uri.Host, uri.Port, null, null);
                    // Waits up to pTimeOutSeconds for the connect; false means it timed out.
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(pTimeOutSeconds));
                    if (!success)
                    {
                        tcpClient.Close();
                    }
                    else
                    {
                        connected = tcpClient.Connected;
                    }
                    // After a timeout or a failed connect this throws; the catch keeps connected
                    // at its current value, so a timeout returns false.
                    tcpClient.EndConnect(result);
                }
                catch
                {
                }
            }

            return connected;
        }
    }
}
