namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 录像类型
    /// </summary>
    /// <remarks>录像类型定义</remarks>
    public enum RecordType
    {
        /// <summary>
        /// Zero is Auto, so an unset RecordType means automatic recording.
        /// </summary>
        Auto = 0, //自动
        Manual, //手动
        Alarm //报警
    }
}
