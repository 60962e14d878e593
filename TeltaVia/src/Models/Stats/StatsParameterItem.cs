/*
 * One sampled value at a point in time, with plot X/Y coordinates and a HasCursor flag.
 */
using System;

namespace TeltaVia.Models.Stats
{
    public class StatsParameterItem
    {
        public DateTime Time { get; set; }
        public float Value { get; set; }
        public float CoordinateX { get; set; }
        public float CoordinateY { get; set; }
        public bool HasCursor { get; set; }
    }
}
