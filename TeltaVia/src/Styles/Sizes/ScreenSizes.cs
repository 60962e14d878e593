/*
 * Three screen size categories plus None, which is zero and so the enum's default.
 */
namespace TeltaVia.Styles.Sizes
{
    public enum ScreenSizes
    {
        None = 0,
        Small = 1,
        Medium = 2,
        Large = 3
    }
}
