using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// A label cut to MaxLines by its renderer.
    /// </summary>
    public class ConstrainedLabel : Label
    {
    }
}
