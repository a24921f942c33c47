namespace BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer
{
    public static class PodcastDomain
    {
        private const string podcastDomainKey = "PodcastUrl";

        /// <summary>
        /// The podcast service's address, from the stored setting; a missing setting or a blank
        /// value both fall back to the built-in domain.
        /// </summary>
        public static string Get(Repository contentRepository)
        {
            var settings = contentRepository.GetSettingsForKey(podcastDomainKey);
            return settings == null || string.IsNullOrWhiteSpace(settings.Value) ? "https://api.soundcloud.com" : settings.Value;
        }
    }
}
