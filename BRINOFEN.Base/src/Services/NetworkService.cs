/*
 * Gives callers a static connectivity check by resolving the platform's INetworkService through
 * the Xamarin.Forms DependencyService.
 */
using System;
using BRINOFEN.Base.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    public class NetworkService
    {
        public static Boolean CheckNetworkStatus()
        {
            return DependencyService.Get<INetworkService>().IsConnected();
        }
    }
}
