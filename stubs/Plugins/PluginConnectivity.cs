// Stands in for Plugin.Connectivity: answers from this machine's network interfaces (connected while an interface
// other than loopback is up). A phone's link is WiFi or cellular: the machine's wired or wireless link is its WiFi.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Other
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        class MachineConnectivity : IConnectivity
        {
            static IEnumerable<NetworkInterface> Up() =>
                NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            public bool IsConnected => Up().Any();

            public IEnumerable<ConnectionType> ConnectionTypes =>
                Up().Select(n => n.NetworkInterfaceType switch
                {
                    NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionType.Cellular,
                    NetworkInterfaceType.Wireless80211 or NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet
                        or NetworkInterfaceType.FastEthernetT => ConnectionType.WiFi,
                    _ => ConnectionType.Other
                }).Distinct().ToList();
        }
    }
}
