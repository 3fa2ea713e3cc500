/*
 * Record of one device's address code, type and status; the constructor stamps the current time
 * and starts with status false.
 */
using System;

namespace ZENDENO.DataActivity
{
    public struct DeviceStatus
    {
        public int AddressCode;
        public DateTime msgTime;
        public bool status;
        public DeviceType type;

        public DeviceStatus(int addressCode, DeviceType type)
        {
            AddressCode = addressCode; msgTime = DateTime.Now; status = false;
            this.type = type;
        }
    }
}
