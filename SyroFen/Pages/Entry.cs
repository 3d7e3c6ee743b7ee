/*
 * Two plain property bags, each pairing a float force with a float timestamp.
 */
namespace SyroFen.Pages
{
    public class MeasurementEntry
    {
        public float timestampMillis { get; set; }
        public float force { get; set; }
    }

    public class GraphEntry
    {
        public float timestampInMinutes { get; set; }
        public float force { get; set; }
    }
}
