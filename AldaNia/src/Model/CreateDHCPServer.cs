/*
 * Runs a DHCP server from the NxDHCPServer library on the host's own Ethernet address. The
 * constructor and StartServer both call Execute on the injected address info, so StartServer works
 * with freshly read addresses, and the server hands out leases from IPStart to IPEnd. Status and
 * trace events are logged. An inactive status triggers CleanupAndRetry, which unhooks the
 * handlers, disposes the server and clears the field, so a later StartServer builds a new one.
 */
using DistributorWave.Model;
using AldaNia.SeriLog;
using NxDHCPServer;
using System;
using System.Net;

namespace AldaNia.Model
{
    public class CreateDHCPServer: ICreateDHCPServer
    {
        private readonly IDWLogger _logger;
        private IDHCPIpAddress _ipInfo = null;

        private NxDHCPServer.DHCPServer m_Server = null;
        public IDHCPIpAddress GetTcpIpInfo()
        {
            return _ipInfo;
        }
        public CreateDHCPServer(IDWLogger logger, IDHCPIpAddress ipInfo)
        {
            _logger = logger;
            _ipInfo = ipInfo;
            _ipInfo.Execute();
            _logger.LogInfo($"Start IP: {_ipInfo.IPStart}, End IP: {_ipInfo.IPEnd}, SubnetMask: {_ipInfo.SubNetMask}");
        }

        public void StartServer()
        {
            _ipInfo.Execute();

            // Execute leaves IPStart empty when no up Ethernet adapter has an IPv4 address;
            // IPAddress.Parse below would throw on an empty string.
            if (string.IsNullOrEmpty(_ipInfo.IPStart))
            {
                _logger.LogError("Empty ip address found, please connect to a powered Quatra 1000 unit and restart again.");
                return;
            }

            var xmlContent = AppConfig.ReadDHCPServerXmlFile();
            xmlContent = null;

            m_Server = new NxDHCPServer.DHCPServer(xmlContent);
            _logger.LogInfo($"Start DHCP Server: Start IP: {_ipInfo.IPStart}");
            // Port 67 is the standard DHCP server port; the server binds to the same address that
            // starts the pool.
            m_Server.EndPoint = new IPEndPoint(IPAddress.Parse(_ipInfo.IPStart), 67);
            _logger.LogInfo($"Start DHCP Server: SubNetMask: {_ipInfo.SubNetMask}");
            m_Server.SubnetMask = IPAddress.Parse(_ipInfo.SubNetMask);
            _logger.LogInfo($"Start DHCP Server: Start IP: {_ipInfo.IPStart}");
            m_Server.PoolStart = IPAddress.Parse(_ipInfo.IPStart);
            _logger.LogInfo($"Start DHCP Server: End IP: {_ipInfo.IPEnd}");
            m_Server.PoolEnd = IPAddress.Parse(_ipInfo.IPEnd);
            // 24 * 60 * 60 seconds is a one-day lease; an offer that is not answered within 30
            // seconds lapses.
            m_Server.LeaseTime = TimeSpan.FromSeconds(24 * 60 * 60);
            m_Server.OfferExpirationTime = TimeSpan.FromSeconds(30);
            // 576 bytes is the minimum datagram size that IPv4 hosts must accept.
            m_Server.MinimumPacketSize = 576;

            m_Server.OnStatusChange += new EventHandler<DHCPStopEventArgs>(Server_OnStatusChange);
            m_Server.OnTrace += new EventHandler<DHCPTraceEventArgs>(Server_OnTrace);
            m_Server.Start();
        }
        /// <summary>
        /// This only calls Stop; the server is disposed in CleanupAndRetry when the inactive status
        /// arrives.
        /// </summary>
        public void StopServer()
        {
            if (m_Server != null)
            {
                m_Server.Stop();
            }
        }

        private void Server_OnTrace(object sender, DHCPTraceEventArgs e)
        {
            _logger.LogInfo($"DHCP Server: {e}");
        }

        private void Server_OnStatusChange(object sender, DHCPStopEventArgs e)
        {
            DHCPServer server = (DHCPServer)sender;

            // Active is read from the server to tell a start from a stop.
            if (server != null && server.Active)
            {
                _logger.LogInfo($"DHCP Server Active: {e}");
            }
            else
            {
                _logger.LogInfo($"DHCP Server inactive: {e}");

                if (e.Reason != null)
                {
                    _logger.LogInfo($"Stop Reason: {e.Reason}");
                }

                // Cleanup after server stops
                CleanupAndRetry();
            }
        }

        private void CleanupAndRetry()
        {
            _logger.LogInfo("DHCP Server cleans up");
            if (m_Server != null)
            {
                // Must disconnect event or timer will be restarted
                m_Server.OnStatusChange -= new EventHandler<DHCPStopEventArgs>(Server_OnStatusChange);
                m_Server.OnTrace -= new EventHandler<DHCPTraceEventArgs>(Server_OnTrace);
                m_Server.Dispose();
                m_Server = null;
            }
        }
    }
}
