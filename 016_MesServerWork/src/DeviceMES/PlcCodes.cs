namespace DeviceMES.PLC
{
    /// <summary>
    /// Tag-type codes (变量类型代码) of the signals 004 MisDataBaseFun reads and writes by code.
    /// </summary>
    public enum tagType
    {
        BarCodeReturn = 54,
        KanbanErr = 304
    }

    /// <summary>
    /// Error codes written to a station's MesErrorType tag.
    /// </summary>
    public enum OpError
    {
        OpNotOkOnline = 1,
        RGV_IdIsNull = 2,
        lineReadEngineTypeIdDisNo = 3
    }

    public static class OpErrorExtensions
    {
        public static int ToInt32(this OpError error)
        {
            return (int)error;
        }
    }
}
