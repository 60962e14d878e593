namespace TeltaVia.Services.Presenter
{
    /// <summary>
    /// How a view is shown: None only binds it (tabs, the home page), Default pushes it onto the
    /// navigation stack, Modal pushes it as a modal page, Popup shows it as a popup page.
    /// </summary>
    public enum PresentationType
    {
        None,
        Default,
        Modal,
        Popup
    }
}
