namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 设备红外控制类型
    /// </summary>
    public enum IRContrlType
    {
        /// <summary>
        /// These values are the device's control codes, so they must not be renumbered.
        /// </summary>
        Focus = 1,//1（保留）
        Palette,//2（伪彩色调色板）
        Scene,//3（伪彩场景）
        Shutter,//4（快门校正）
        Enhance,//5（图像增强）
        Turn,//6（图像翻转）
        Brightness,//7（图像亮度）
        Constract,//8（图像对比度）
        Menu,//9（Menu）
        Left,//10（左方向控制）
        Right,//11（右方向控制）
        Confirm,//12确认
        Save,//13保存
        /// <summary>
        /// Explicitly 15, so 14 is skipped. Parameter A is a 1-bit auto-shutter switch; B is the
        /// interval, 1-65535 ms.
        /// </summary>
        SetShutter = 15,//15  A： 1bit 自主快门开关   0-关闭 1-开启  B：1-65535ms  自主快门时间间隔
    }


    /// <summary>
    /// 设备可见光控制类型
    /// </summary>
    public enum VLContrlType
    {
        /// <summary>
        /// Device control codes; the explicit values pin Saturation to 4 and DefaultVL to 8.
        /// </summary>
        Zoom = 1,//1（数字变焦）
        Focus, //2(数字聚焦)
        Brightness,//3（图像亮度 -40-40）
        Constract,//4（图像对比度-40-40）
        /// <summary>
        /// Saturation is set explicitly to 4, so Chroma that follows is 5.
        /// </summary>
        Saturation = 4,//4（图像饱和度 0-100）
        Chroma, //5（图像色度-0-100）
        /// <summary>
        /// Explicitly 8, so 6 and 7 have no member.
        /// </summary>
        DefaultVL = 8 //8 恢复默认参数
    }
}
