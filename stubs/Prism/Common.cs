// Stand-in for Prism.Common (Prism.Forms): reading a navigation URI into its segments.
using System.Collections.Generic;
using Prism.Navigation;

namespace Prism.Common
{
    /// <summary>"/A/B?x=1" → segments "A", "B?x=1"; a segment's name is before '?', its query after.</summary>
    public static class UriParsingHelper
    {
        public static List<string> GetUriSegments(string uri) =>
            new List<string>(uri.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries));

        public static string GetSegmentName(string segment)
        {
            var q = segment.IndexOf('?');
            return q < 0 ? segment : segment.Substring(0, q);
        }

        /// <summary>The segment's own query, then the given parameters.</summary>
        public static INavigationParameters GetSegmentParameters(string segment, INavigationParameters parameters)
        {
            var q = segment.IndexOf('?');
            var result = new NavigationParameters(q < 0 ? null : segment.Substring(q + 1));
            if (parameters != null) foreach (var p in parameters) result.Add(p.Key, p.Value);
            return result;
        }
    }
}
