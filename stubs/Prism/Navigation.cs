// Stand-in for Prism.Navigation (Prism.Forms): the navigation contracts, parameters and result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    sealed class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        object this[string key] { get; }
    }

    /// <summary>
    /// Ordered key/value pairs; keys compare ordinally and may repeat (the indexer gives the first, or null).
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        /// <summary>Reads "a=1&amp;b=2" (a leading '?' is skipped); values are unescaped strings, pairs without '=' dropped.</summary>
        public NavigationParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                var eq = pair.IndexOf('=');
                if (eq < 0) continue;
                Add(Uri.UnescapeDataString(pair.Substring(0, eq)), Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
        }

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries) if (string.Equals(entry.Key, key, StringComparison.Ordinal)) return entry.Value;
                return null;
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Exists(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Told when its page is navigated away from and when it is navigated to (also on going back).</summary>
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    /// <summary>Called once, when its page is created by navigation, with that navigation's parameters.</summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }
}
