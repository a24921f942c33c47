/*
 * Plain data holder for one article entry in a collection view: ids, name, summary, image id, a
 * published date kept as a string, a download flag and the parent's name, with no behaviour of its
 * own.
 */
using FFImageLoading.Forms;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    public class CollectionViewNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Summary { get; set; }
        public string ImageId { get; set; }
        public string PublishedDate { get; set; }
        public bool IsDownloaded { get; set; }
        public string ParentName { get; set; }
    }
}
