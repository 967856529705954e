using System;

namespace APICommon.Devices
{
    public class ProfileDevicesDataModel
    {
        public DateTime LastUsed { get; set; }
    }
}
