/*
 * Carries one carousel position index as a mutable data object.
 */
namespace BRINOFEN.Base.Messages
{
    public class CarouselPositionMessage
    {
        public int CarouselPosition { get; set; }
    }
}
