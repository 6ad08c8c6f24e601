/*
 * Groups the values for one shutdown request as public fields of a struct. Assigning it copies
 * every field.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public struct ShutdownInfo
    {
        public int key;
        public string machine;
        public int reserved;

        public int warningtime;

        public ShutdownReason reason;


        public string warningmessage;

        public string reserved2;

        public string macaddress;


        public bool useforce;
    }
}
