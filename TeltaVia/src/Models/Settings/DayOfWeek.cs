namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A timer's day as a picker item; Number runs from 0 (Monday) to 6 (Sunday).
    /// </summary>
    public class DayOfWeek
    {
        public DayOfWeek(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public int Number { get; }
        public string Name { get; }
    }
}
