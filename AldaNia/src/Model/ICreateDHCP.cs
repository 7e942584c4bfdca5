/*
 * Contracts for starting and stopping a DHCP server, reading back its address range and subnet
 * mask, and refreshing table views.
 */
namespace AldaNia.Model
{
    public interface ICreateDHCPServer
    {
        void StartServer();

        void StopServer();

        /// <summary>
        /// Returns the address range and mask as string properties, not as parsed addresses.
        /// </summary>
        IDHCPIpAddress GetTcpIpInfo();

    }

    public interface IDHCPIpAddress
    {
        string IPStart { get; set; }
        string IPEnd { get; set; }
        string SubNetMask { get; set; }
        void Execute();

    }

    public interface IUpdateTableView
    {
        void UpdateTableViews();
    }


}
