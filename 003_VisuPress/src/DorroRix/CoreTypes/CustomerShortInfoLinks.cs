/*
 * Holds the details, image and records link strings of a customer summary.
 */
namespace VisuPress.CoreTypes
{
    public class CustomerShortInfoLinks
    {
        public string Details { get; set; }
        public string Image { get; set; }
        public string Records { get; set; }
    }
}
