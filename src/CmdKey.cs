/*
 * Lists the command codes accepted by SendCmd on the infrared and visible-light camera interfaces.
 */
namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 命令
    /// </summary>
    /// <remarks>命令类型定义</remarks>
    public enum CmdKey
    {
        /// <summary>
        /// Zoom_In is explicitly 0, so every later member's value is its position in the list.
        /// Inserting a member shifts every code after it.
        /// </summary>
        Zoom_In = 0,
        Zoom_Out,
        Zoom_Stop,
        FocusAuto,
        FocusFar,
        FocusNear,
        FocusStop,
        Shutter,
        Palette,
        AutoShutterTime,
        //可见光的控制
        TILT_UP,
        TILT_DOWN,
        PAN_LEFT,
        PAN_RIGHT,
        UP_LEFT,
        UP_RIGHT,
        DOWN_LEFT,
        DOWN_RIGHT,
        STOP,
        SET_PRESET,
        CLE_PRESET,
        GOTO_PRESET,
        WIPER_PWRON,//清扫
        MENU,
        EXPERT_MENU,
        ADD,
        REDUCE,
        ZIMUC,
        POPUP,
        Reboot,
        UpInstall,
        DownInstall
    } 
}
