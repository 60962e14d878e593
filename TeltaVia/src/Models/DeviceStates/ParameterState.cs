namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// One reading of the device (fuel, voltage, temperature ...): Value holds the formatted value
    /// with its unit. MagicSystemsType is the parameter's name for the statistics request, null
    /// when the reading has no statistics.
    /// </summary>
    public class ParameterState
    {
        public string Key { get; set; }
        public string Icon { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public string MagicSystemsType { get; set; }
    }
}
