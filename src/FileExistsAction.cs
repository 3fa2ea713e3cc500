namespace ZENDENO.DataActivity
{
    /// <summary>
    /// 文件存在动作
    /// </summary>
    /// <remarks>文件存在动作定义</remarks>
    public enum FileExistsAction
    {
        /// <summary>
        /// Zero is Overwrite, so a default FileExistsAction overwrites the existing file.
        /// </summary>
        Overwrite = 0, //覆盖
        Append, //追加
        Cancel //取消
    }
}
