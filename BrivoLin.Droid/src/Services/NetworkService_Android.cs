/*
 * Answers whether the device has a connected network by asking the system ConnectivityManager for
 * the active network.
 */
using Android.App;
using Android.Content;
using Android.Net;
using BRINOFEN.Base.Services.Interfaces;

namespace BrivoLin.Droid.Services
{
    public class NetworkService_Android : INetworkService
    {
        public NetworkService_Android()
        {
        }

        public bool IsConnected()
        {

            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
            // With no active network the value is null, which counts as offline. A network that
            // exists but is not yet connected also returns false.
            if ((activeConnection != null) && activeConnection.IsConnected)
            {
                // Connection Found
                return true;
            }
            else
            {
                // Not found
                return false;
            }

        }
    }
}
