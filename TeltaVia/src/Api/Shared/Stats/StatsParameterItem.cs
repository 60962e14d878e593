using System;

namespace TeltaVia.Api.Shared.Stats
{
    /// <summary>
    /// One reading of a device parameter.
    /// </summary>
    public class StatsParameterItem
    {
        public DateTime Time { get; set; }

        public float Value { get; set; }
    }
}
