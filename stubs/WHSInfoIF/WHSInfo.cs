// Stand-in for the server's client list (WHSInfoIF): reads the clients from the registry key
// where the server keeps them, one subkey a client.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WHSInfoIF
{
    public interface IComputerInfo
    {
        string ComputerName { get; }
        string Description { get; }
        string IPAddress { get; }
        int IsOnline { get; }
        uint OSMajorNumber { get; }
        uint OSMinorNumber { get; }
    }

    public class WHSInfo
    {
        public const string ClientsKey = @"SOFTWARE\Microsoft\Windows Home Server\Transport\Clients";

        public IComputerInfo[] GetClientComputerInfo()
        {
            List<IComputerInfo> clients = new List<IComputerInfo>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ClientsKey))
            {
                if (key == null) return clients.ToArray();
                foreach (string id in key.GetSubKeyNames())
                {
                    using (RegistryKey client = key.OpenSubKey(id))
                    {
                        clients.Add(new ComputerInfo(client));
                    }
                }
            }
            return clients.ToArray();
        }

        private class ComputerInfo : IComputerInfo
        {
            public ComputerInfo(RegistryKey key)
            {
                ComputerName = (string)key.GetValue("MachineName");
                Description = (string)key.GetValue("Description", "");
                IPAddress = (string)key.GetValue("IPAddress", "");
                IsOnline = Convert.ToInt32(key.GetValue("IsOnline", 0));
                OSMajorNumber = Convert.ToUInt32(key.GetValue("OSMajorNumber", 0));
                OSMinorNumber = Convert.ToUInt32(key.GetValue("OSMinorNumber", 0));
            }

            public string ComputerName { get; private set; }
            public string Description { get; private set; }
            public string IPAddress { get; private set; }
            public int IsOnline { get; private set; }
            public uint OSMajorNumber { get; private set; }
            public uint OSMinorNumber { get; private set; }
        }
    }
}
