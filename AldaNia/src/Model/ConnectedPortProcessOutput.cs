/*
 * Plain data holder: a job name plus two boolean settings, with no logic.
 */
namespace AldaNia.Model
{
    public class ConnectedPortProcessOutput
    {
        public string JobName { get; set; }
        public bool SupportingDeviceSetting { get; set; }
        public bool AddingSlavePortsAutomatically { get; set; }
    }
}
