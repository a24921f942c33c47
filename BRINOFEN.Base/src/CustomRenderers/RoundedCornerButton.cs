using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// A button drawn with rounded corners and no capitals by its renderer.
    /// </summary>
    public class RoundedCornerButton : Button
    {
    }
}
