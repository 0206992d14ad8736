/*
 * Returns the address of the first network interface that is up, is not loopback and has a
 * six-byte physical address, as the separator-free hex text from PhysicalAddress.ToString, or null
 * when no interface qualifies.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace StockApp
{
    public static class MachineInfo
    {
        public static string GetPrimaryMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetPhysicalAddress() != null
                    && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .FirstOrDefault();

            if (nic == null)
                return null;

            return nic.GetPhysicalAddress().ToString();
        }
    }
}
