/*
 * Keeps a list of Device objects, tracks one current device, and lazily loads the system
 * configuration from SystemConfig.xml. If that file is missing, it is first created from an
 * embedded resource. AddDevice and the remove methods set IsDirty when the list actually changes.
 * Removal closes a device before dropping it and clears CurrDev if that device was the one
 * removed. The stop methods close devices but leave them in the list. Several events are raised
 * through matching trigger methods.
 */
using ZENDENO.DataProvider.AccessLayer.LocalConfig;
using System.Collections.Generic;

namespace ZENDENO.DataActivity
{
    public class DeviceMgr
    {

        #region  variables
        /// <summary>
        /// May be null. RemoveDevice and RemoveAllDevice reset it to null when the device it points
        /// to is removed.
        /// </summary>
        private Device _CurrDev;
        private SystemConfig systemConfig;
        private List<Device> _DeviceList;
        public List<Device> DeviceList
        {
            get { return _DeviceList; }
        }

        public Device CurrDev
        {
            get { return _CurrDev; }
            set { _CurrDev = value; }
        }

        public SystemConfig SystemConfig
        {
            get {
                // The configuration is loaded on first access and cached. Later reads return the
                // same object even if the file changes on disk.
                if (systemConfig == null)
                {
                    // The relative path resolves against the process's current working directory.
                    if (!System.IO.File.Exists("SystemConfig.xml"))
                    {
                        // This only runs when the file is absent, so AppendAllText creates the
                        // file and the resource text becomes its whole content.
                        System.IO.File.AppendAllText(@"SystemConfig.xml", ZENDENO.DataProvider.Properties.Resource.SystemConfig);
                    }
                    SystemConfigIntf = new SystemConfigInterface("SystemConfig.xml");
                    systemConfig = SystemConfigIntf.devceconfig;
                }
                return systemConfig;
            }
        }

        /// <summary>
        /// Assigned only as a side effect of the SystemConfig getter, so it stays null until that
        /// getter has been read once.
        /// </summary>
        public SystemConfigInterface SystemConfigIntf = null;

        /// <summary>
        /// Set to true by AddDevice, RemoveDevice and RemoveAllDevice when the list changes.
        /// Nothing in this class resets it.
        /// </summary>
        public bool IsDirty = false;
        #endregion

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        public DeviceMgr()
        {
            _CurrDev = null;
            _DeviceList = new List<Device>();
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~DeviceMgr()
        {
         
        }
        #endregion

        #region Event
        /// <summary>
        /// 状态改变的事件处理函数
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate OnDeviceStateChangedEventHandler;

        /// <summary>
        /// 状态改变的事件触发函数
        /// </summary>
        public void DeviceStateChangedNotifyEvent()
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null to invoke. The other trigger methods follow the
            // same pattern.
            DelegateBaseClass.BaseTypeDelegate temp = OnDeviceStateChangedEventHandler;
            if (temp != null)
            {
                temp();
            }
        }

        /// <summary>
        /// 等待界面事件处理函数
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<bool,bool,string> OnWaitingEventHandler;

        /// <summary>
        /// 等待界面事件触发函数
        /// </summary>
        public void OnWaitingEventHandlerEvent( bool toWaite,  bool isGray,  string txtHint)
        {
            DelegateBaseClass.BaseTypeDelegate<bool,bool,string> temp = OnWaitingEventHandler;
            if (temp != null)
            {
                temp(toWaite, isGray, txtHint);
            }
        }

        /// <summary>
        /// 未结算事件处理函数
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate OnUnSettledNumEventHandler;

        /// <summary>
        /// 未结算事件触发函数
        /// </summary>
        public void OnUnSettledNumEventHandlerEvent()
        {
            DelegateBaseClass.BaseTypeDelegate temp = OnUnSettledNumEventHandler;
            if (temp != null)
            {
                temp();
            }
        }

        /// <summary>
        /// 删除单条记录事件处理函数
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<int> OnDeleteSingleRecordEventHandler;

        /// <summary>
        /// 删除单条记录事件触发函数
        /// </summary>
        public void OnDeleteSingleRecordEvent(int  alarmID)
        {
            DelegateBaseClass.BaseTypeDelegate<int> temp = OnDeleteSingleRecordEventHandler;
            if (temp != null)
            {
                temp(alarmID);
            }
        }


        /// <summary>
        /// 锁定控制事件处理函数
        /// </summary>
        public event DelegateBaseClass.BaseTypeDelegate<Device, bool> OnLockPicSetControlEventHandler;

        /// <summary>
        /// 锁定控制事件触发函数
        /// </summary>
        public void OnLockPicSetControlEvent(Device dev, bool IsLock)
        {
            DelegateBaseClass.BaseTypeDelegate<Device, bool> temp = OnLockPicSetControlEventHandler;
            if (temp != null)
            {
                temp(dev, IsLock);
            }
        }
        #endregion

        #region method
        /// <summary>
        /// 添加设备
        /// </summary>
        public bool AddDevice(Device device)
        {
            // A null device is the only case that returns false.
            if (device == null)
                return false;

            // Devices are matched by DevID. A duplicate is not added and IsDirty is left
            // unchanged, yet the method still returns true. For example, with DevID 3 already
            // listed, adding another device with DevID 3 returns true and the count stays the
            // same.
            bool Exist = false;

            for (int i = 0; i < _DeviceList.Count; i++)
            {
                if (device.DevID == _DeviceList[i].DevID)
                {
                    Exist = true;
                    break;
                }
            }

            if (Exist == false)
            {
                IsDirty = true;
                _DeviceList.Add(device);
            }
            return true;
        }

        /// <summary>
        /// 移除设备
        /// </summary>
        public bool RemoveDevice(int deviceID)
        {
            // Each pass of this outer loop scans the whole list. A match returns during the first
            // pass; with no match, every pass finds nothing and the method returns false.
            for (int j = 0; j < _DeviceList.Count; j++)
            {
                if (_DeviceList != null && _DeviceList.Count > 0)
                {
                    Device device = null;
                    foreach (Device iter in _DeviceList)
                    {
                        if (iter != null && deviceID == iter.DevID)
                        {
                            iter.CloseDevice();

                            device = iter;
                            // The loop breaks before the list is modified, because removing an
                            // item inside the foreach would throw on the next iteration.
                            break;
                        }
                    }

                    if (device != null)
                    {
                        IsDirty = true;
                        _DeviceList.Remove(device);
                        // As in RemoveAllDevice, CurrDev does not outlive its removal.
                        if (_CurrDev == device)
                            _CurrDev = null;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 停止设备
        /// </summary>
        public bool StopDevice(int deviceID)
        {
            // Closes the first device with a matching DevID but keeps it in the list. IsDirty and
            // CurrDev are not touched.
            for (int i = 0; i < _DeviceList.Count; i++)
            {
                if (deviceID == _DeviceList[i].DevID)
                {
                    _DeviceList[i].CloseDevice();
                    return true;
                }
            }
            return false;
        }
      
        /// <summary>
        /// 移除所有设备
        /// </summary>
        public void RemoveAllDevice()
        {
            if (_DeviceList != null && _DeviceList.Count > 0)
            {
                // The list is cleared only after the loop, because changing it during the foreach
                // would throw.
                foreach (Device iter in _DeviceList)
                {
                    iter.CloseDevice();
                    if (_CurrDev != null && _CurrDev == iter)
                    {
                        _CurrDev = null;
                    }
                }
                IsDirty = true;
                _DeviceList.Clear();
            }
        }

        /// <summary>
        /// 停止所有设备
        /// </summary>
        public void StopAllDevice()
        {
            // Each call searches by DevID from the start of the list. When IDs are unique, as
            // AddDevice keeps them, this closes each device exactly once.
            for (int i = 0; i < _DeviceList.Count; i++)
            {
                StopDevice(_DeviceList[i].DevID);
            }
        }
        #endregion
    }
}
