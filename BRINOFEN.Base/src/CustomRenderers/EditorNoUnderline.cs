using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// An editor without the platform underline and padding.
    /// </summary>
    public class EditorNoUnderline : Editor
    {
    }
}
