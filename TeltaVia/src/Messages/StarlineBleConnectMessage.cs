/*
 * Message type with no data; only its type carries meaning to receivers.
 */
namespace TeltaVia.Messages
{
    public class StarlineBleConnectMessage
    {
    }
}
