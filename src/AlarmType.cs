namespace ZENDENO.DataActivity
{
    public enum TemprType
    {
        /// <summary>
        /// Starts at 1, so a default (zero) TemprType matches no named mode.
        /// </summary>
        HighTempr = 1,//高温模式
        LowTempr,//低温模式
        LowTemprEableChange//温差模式
    }

    public enum AlarmType
    {
        /// <summary>
        /// Starts at 1, so a default (zero) AlarmType matches no named alarm type.
        /// </summary>
        HighTempr = 1,//高温报警
        LowTempr,//低温报警
        HighLowTempr//高低温报警
    }
}
