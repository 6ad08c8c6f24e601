/*
 * Holds three string constants for web locations. Because they are const, their values are copied
 * into any calling assembly at build time.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public static class Globals
    {
        public const string TelraRenUrl = "http://www.vendor.example/link.php?id=13";
        public const string UpdateFileUrl = "http://www.vendor.example/downloads/liveautoexitwhs.xml";
        public const string DonateUrl = "http://www.vendor.example/link.php?id=25";
        
        
    }
}
