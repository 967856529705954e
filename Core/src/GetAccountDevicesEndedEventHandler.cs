/*
 * A callback that receives a device lookup's result code and the account's devices.
 */
using System.Collections.Generic;
using APICommon.Devices;

namespace Core
{
    public delegate void GetAccountDevicesEndedEventHandler(int code, List<ProfileDevicesDataModel> devices);
}
