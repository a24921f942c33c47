/*
 * Status request body. AppId defaults to the AuthId resource at construction, and Version here is
 * an int rather than a string.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models.Auth
{

    public class UserStatusRequest
    {
        public string UserId { get; set; }
        public string UserToken { get; set; }
        public string AppId { get; set; } = (string)Application.Current.Resources["AuthId"];
        public int Version { get; set; }
    }
}
