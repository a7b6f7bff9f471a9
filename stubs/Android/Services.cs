// Stand-in of the device services the app calls: location (fixes from the `gps` command),
// connectivity (the `network` command) and Java.Net over System.Net.
using System.Collections.Generic;
using System.Net;
using Android.OS;
using AndroidStub;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Power
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        internal Location LastFix;
        internal readonly List<ILocationListener> Listeners = new List<ILocationListener>();

        /// <summary>
        /// Always returns gps, whatever the criteria and enabledOnly, unlike Android, which chooses
        /// among the providers and can return null.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => GpsProvider;

        public bool IsProviderEnabled(string provider) => provider == GpsProvider;

        public Location GetLastKnownLocation(string provider) => provider == GpsProvider ? LastFix : null;

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            if (!Listeners.Contains(listener))
            {
                Listeners.Add(listener);
            }
        }

        public void RemoveUpdates(ILocationListener listener) => Listeners.Remove(listener);

        internal void Fix(Location location)
        {
            LastFix = location;
            foreach (var listener in Listeners.ToArray())
            {
                listener.OnLocationChanged(location);
            }
        }
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
        Vpn = 17
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Every network reported here is a connected Wifi network. The off state shows only as a
        /// null ActiveNetworkInfo, so a disconnected or mobile network cannot be simulated.
        /// </summary>
        public bool IsConnected => true;
        public ConnectivityType Type => ConnectivityType.Wifi;
        public string TypeName => "WIFI";
    }

    public class ConnectivityManager
    {
        /// <summary>A connected Wifi network while the device's network is on, null while off.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo() : null;
    }
}

namespace Java.Net
{
    public enum HttpStatus
    {
        Ok = 200
    }

    public class URL
    {
        readonly string spec;

        public URL(string spec)
        {
            this.spec = spec;
        }

        public URLConnection OpenConnection() => new HttpURLConnection(spec);
    }

    public class URLConnection { }

    public class HttpURLConnection : URLConnection
    {
        readonly HttpWebRequest request;
        HttpStatus responseCode;

        internal HttpURLConnection(string spec)
        {
            request = (HttpWebRequest)WebRequest.Create(spec);
        }

        public int ConnectTimeout
        {
            get => request.Timeout;
            set => request.Timeout = value;
        }

        public HttpStatus ResponseCode => responseCode;

        public void SetRequestProperty(string key, string value)
        {
            if (key == "User-Agent") request.UserAgent = value;
            else if (key == "Connection") request.KeepAlive = value != "close";
            else request.Headers[key] = value;
        }

        public void Connect()
        {
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    responseCode = (HttpStatus)(int)response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                responseCode = (HttpStatus)(int)response.StatusCode;
            }
        }
    }
}
