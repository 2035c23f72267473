namespace AMSTRAYUI
{
    /// <summary>
    /// Driver names and versions shown on the About tab, as read from WMI and the driver files.
    /// </summary>
    public class DriverElement
    {
        public string AMSMailboxDrv { get; set; }
        public string AMSMailboxDrvVersion { get; set; }
        public string BIOSdrv { get; set; }
        public string BIOSdrvVersion { get; set; }
        public string AMDpspdrv { get; set; }
        public string AMDpspdrvVersion { get; set; }
        public string WLANdrv { get; set; }
        public string WLANdrvVersion { get; set; }
        public string LANLETRAGraphicsdrv { get; set; }
        public string LANLETRAGraphicsdrvVersion { get; set; }
        public string S0i3drv { get; set; }
        public string S0i3version { get; set; }
    }
}
