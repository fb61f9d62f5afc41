// Stand-in for Plugin.DeviceInfo, which no registry here serves: the device is this machine.
using System;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public string Id => Environment.MachineName;
        public PlatformID Platform => Environment.OSVersion.Platform;
    }
}
