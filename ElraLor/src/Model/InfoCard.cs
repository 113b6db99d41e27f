/*
 * Info card content: image, title, text and a link that shows only when CardLinkAddress is
 * non-empty.
 */
namespace ElraLor.Model
{
    public class InfoCard
    {
        public string ImageSource { get; set; }
        public string CardTitle { get; set; }
        public string CardText { get; set; }
        public string CardLinkText { get; set; }

        public string CardLinkAddress { get; set; }

        public bool CardLinkVisible => !string.IsNullOrEmpty(CardLinkAddress);
    }
}
