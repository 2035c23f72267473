/*
 * Groups fourteen string properties with public getters and setters, so a serializer can fill each
 * one by name; as a struct, every assignment copies all of them, and any property never set stays
 * null.
 */
namespace AMSTRAYUI
{
    /// <summary>
    /// The service's status message as JSON; each property is named as its TrayKey.
    /// </summary>
    public struct JsonAMSParameters
    {
        public string ServiceState { get; set; }
        public string ProvisionStatus { get; set; }
        public string MPMVersion { get; set; }
        public string KVMStatus { get; set; }
        public string LANLETRAProductVersion { get; set; }
        /// <summary>
        /// The name is spelled with three s, and the message's key must be spelled the same way to
        /// reach this property.
        /// </summary>
        public string IPv4Adresss { get; set; }
        public string SubnetMask { get; set; }
        public string IPv4Gateway { get; set; }
        public string IPv4DnsServer { get; set; }
        public string AddressOrigin { get; set; }
        public string ProvisionedPort { get; set; }
        public string Network { get; set; }
        public string DHCPServer { get; set; }
        public string AIMTversion { get; set; }
    }
}
