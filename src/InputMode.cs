/*
 * Chooses how DlgInput behaves: free-text message entry or MAC address list entry.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public enum InputMode
    {
        Normal,
        Mac
    }
}
