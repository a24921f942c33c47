/*
 * A question id and its text, with an integer text limit.
 */
namespace BRINOFEN.Base.Models.Util
{
    public class QustionIdAndText
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public int TextLimit { get; set; }

    }
}
