/*
 * Returns the URL prefix under which Android serves files bundled in the app's assets folder.
 */
using BRINOFEN.Base.Services.Interfaces;

namespace BrivoLin.Droid.Services
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
