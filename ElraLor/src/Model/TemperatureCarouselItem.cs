
/*
 * Carousel entry pairing display text with its integer temperature value.
 */
namespace ElraLor.Model
{
    public class TemperatureCarouselItem
    {
        public string DisplayText { get; set; }
        public int Value { get; set; }

        public TemperatureCarouselItem()
        {
        }
    }
}
