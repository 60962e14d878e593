namespace TeltaVia.Api.Shared
{
    /// <summary>
    /// A group of commands (CommandItem.Group holds its Key).
    /// </summary>
    public class CommandGroupItem
    {
        public string Key { get; set; }

        public string Title { get; set; }
    }
}
