namespace TeltaVia.Models
{
    /// <summary>
    /// How a command is sent; None means the command has no usable transport.
    /// </summary>
    public enum CommandTransport
    {
        None,
        Internet,
        SMS,
        Call
    }
}
