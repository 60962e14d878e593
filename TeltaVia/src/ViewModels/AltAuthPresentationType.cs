namespace TeltaVia.ViewModels
{
    /// <summary>
    /// Whether the PIN page checks the PIN (Authentication) or sets a new one (Registration).
    /// </summary>
    public enum AltAuthPresentationType
    {
        Authentication,
        Registration
    }
}
