/*
 * Platform contract for network checks: whether a named host is reachable, and connection states
 * reported through the NetworkStatus values.
 */
using talleto;

namespace talleto.Droid
{
    public interface IConnectivity
    {
        bool IsHostReachable(string hostName);

        NetworkStatus RemoteHostStatus();

        NetworkStatus InternetConnectionStatus();

        NetworkStatus LocalWifiConnectionStatus();
    }

    public enum NetworkStatus
    {
        Unknown,
        Disconnected,
        ConnectedViaWifi,
        ConnectedViaMobile
    }
}
