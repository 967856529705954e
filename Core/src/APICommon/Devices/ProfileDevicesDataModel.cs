/*
 * One device on a profile: its application instance id and when it was last used.
 */
using System;

namespace APICommon.Devices
{
    public class ProfileDevicesDataModel
    {
        public string ApplicationInstanceId { get; set; }

        public DateTime LastUsed { get; set; }
    }
}
