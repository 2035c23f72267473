namespace AMSTRAYUI
{
    /// <summary>
    /// The values that the manageability service sends to the tray in its status message.
    /// </summary>
    public enum TrayKey
    {
        ServiceState,
        ProvisionStatus,
        MPMVersion,
        KVMStatus,
        LANLETRAProductVersion,
        IPv4Adresss,
        SubnetMask,
        IPv4Gateway,
        IPv4DnsServer,
        AddressOrigin,
        ProvisionedPort,
        Network,
        DHCPServer,
        AIMTversion
    }
}
