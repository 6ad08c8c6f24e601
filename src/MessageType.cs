/*
 * Two values, Action (0) and Message (1), numbered by declaration order.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public enum MessageType
    {
        Action,
        Message
    }
}
