/*
 * Login request body for Json.NET. The two credential properties serialize as UserName and
 * Password. AppId and DeviceId both default to the AuthId application resource at construction, so
 * that resource must exist.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace BRINOFEN.Base.Models.Auth
{
    public class AuthRequest
    {
        [JsonProperty(PropertyName = "UserName")]
        public string CredentialOne { get; set; }
        [JsonProperty(PropertyName = "Password")]
        public string CredentialTwo { get; set; }
        public string AppId { get; set; } = (string)Application.Current.Resources["AuthId"];
        public string DeviceId { get; set; } = (string)Application.Current.Resources["AuthId"];
        public string Version { get; set; }
    }
}
