/*
 * Five public string settings for title text and colors; nothing here checks or defaults them, so
 * unset values stay null.
 */
using Newtonsoft.Json;

namespace BRINOFEN.Base.Models
{
    public class HeroFullWidthSettings
    {
        public string StaticTitleText { get; set; }
        public string StaticTitleColor { get; set; }
        public string StaticTitleUderlineColor { get; set; }
        public string FolderTitleColor { get; set; }
        public string SubtitleColor { get; set; }
    }
}
