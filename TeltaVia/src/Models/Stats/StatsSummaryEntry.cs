/*
 * A value fixed at construction, paired with settable text labels for the entry and its value.
 */
namespace TeltaVia.Models.Stats
{
    public class StatsSummaryEntry
    {
        public StatsSummaryEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
    }
}
