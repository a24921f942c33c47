using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// A list view whose renderer hides the scroll bars.
    /// </summary>
    public class MXNonScrollListView : ListView
    {
    }
}
