using System.Runtime.InteropServices;

namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 设备信息
    /// </summary>
    /// <remarks>设备信息结构体定义</remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagDeviceInfo
    {
        /// <summary>
        /// 设备型号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string szSeries;
        /// <summary>
        /// 设备序列号  序列号：通过用户注册和 SADP 软件上配置的信息，验证是否为合法设备 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string szSerialNO;
        /// <summary>
        /// MAC地址    校验重复设备用，通过用户注册验证是否为重复设备 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string szMAC;
        /// <summary>
        /// 设备上配置的IP地址  SADP配置的IP，是否存在相同IP配置 
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szIPv4Address;
        /// <summary>
        /// 设备子掩码
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szIPv4SubnetMask;
        /// <summary>
        /// 设备类型
        /// </summary>
        public uint dwDeviceType;
        /// <summary>
        /// 端口设置
        /// </summary>
        public uint dwPort;
        /// <summary>
        /// 编码芯片个数
        /// </summary>
        public uint dwNumberOfEncoders;
        /// <summary>
        /// 硬盘个数
        /// </summary>
        public uint dwNumberOfHardDisk;
        /// <summary>
        /// 设备中主控版本信息
        /// </summary> 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string szDeviceSoftwareVersion;
        /// <summary>
        /// 设备中DSP版本信息
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string szDSPVersion;
        /// <summary>
        /// 设备开机时间
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string szBootTime;
        /// <summary>
        /// 返回状态
        /// </summary>
        /// <remarks>0:成功 -1:数据长度不符合要求 -2:设备注册密码错误 </remarks>
        public int iResult;
        /// <summary>
        /// 设备更多描述信息
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string szDevDesc;
        /// <summary>
        /// 设备OEM信息
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string szOEMinfo;
        /// <summary>
        /// IPv4默认网关
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string szIPv4Gateway;
        /// <summary>
        /// IPv6地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
        public string szIPv6Address;
        /// <summary>
        /// IPv6网关
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
        public string szIPv6Gateway;
        /// <summary>
        /// IPv6子网前缀长度
        /// </summary>
        public byte byIPv6MaskLen;
        /// <summary>
        /// 手机结构采集能力
        /// </summary>
        public byte bySupport;
        /// <summary>
        /// IPv4, 是否启用DHCP功能
        /// </summary>
        public byte byDhcpEnabled;
        /// <summary>
        /// 保留字段
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string byRes1;

    }
}
