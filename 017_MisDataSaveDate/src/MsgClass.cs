using System.Collections.Generic;

namespace MisDataSaveDate
{
    #region 消息响应头
    /// <summary>
    /// 消息响应头
    /// </summary>
    public class msgResHeader
    {
        /// <summary>
        /// 消息id
        /// </summary>
        public string MsgId { get; set; }
        /// <summary>
        /// 消息返回代码（200-成功，500-失败）
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 消息返回消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 消息返回数据
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// 消息响应头
    /// </summary>
    public class msgResHeaderCheckCount
    {
        /// <summary>
        /// 消息id
        /// </summary>
        public string MsgId { get; set; }
        /// <summary>
        /// 消息返回代码（200-成功，500-失败）
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 消息返回消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 检测总次数
        /// </summary>
        public checkCountData Data { get; set; }
    }
    /// <summary>
    /// 检测总次数
    /// </summary>
    public class checkCountData
    {
        /// <summary>
        /// OK
        /// </summary>
        public int CheckCountOk { get; set; }
        /// <summary>
        /// NG
        /// </summary>
        public int CheckCountNg { get; set; }
    }
    #endregion
    #region 监测数据 

    /// <summary>
    /// 在线监测数据总
    /// </summary>
    public class OnlineCheckData
    {
        /// <summary>
        /// 消息编号
        /// </summary>
        public string MsgId { get; set; } = "";
        /// <summary>
        /// 工位编号
        /// </summary>
        public string OpCode { get; set; } = "";
        /// <summary>
        /// 电芯条码
        /// </summary>
        public string ProductionCode { get; set; } = "";
        /// <summary>
        /// 扫码时间
        /// </summary>
        public string ScanTime { get; set; } = "";
        /// <summary>
        /// 操作者编号
        /// </summary>
        public string CheckPerson { get; set; } = "";
        /// <summary>
        /// 合格标识（1：合格，0：不合格）
        /// </summary>
        public int QualityMark { get; set; } = 1;
        /// <summary>
        /// 检测数据列表
        /// </summary>
        public List<OnlineCheckData_CheckData> CheckData { get; set; } = new List<OnlineCheckData_CheckData>();
    }

    /// <summary>
    /// One measured item of an OnlineCheckData entry. Each one becomes one row through
    /// 测量数据合格_增加_测试设备, tied to its header by Id_tagCF. Values stay strings and go to the procedure
    /// as sent. Missing keys keep "" and QualityMark 1, but Unit has no default and stays null when
    /// omitted.
    /// </summary>
    public class OnlineCheckData_CheckData
    {
        /// <summary>
        /// 检测项编号
        /// </summary>
        public string CheckCode { get; set; } = "";
        /// <summary>
        /// 检测项名称
        /// </summary>
        public string CheckName { get; set; } = "";
        /// <summary>
        /// 标准值（理论值）
        /// </summary>
        public string StandardValue { get; set; } = "";
        /// <summary>
        /// 最小值（下限值）
        /// </summary>
        public string MinValue { get; set; } = "";
        /// <summary>
        /// 最大值（上限值）
        /// </summary>
        public string MaxValue { get; set; } = "";
        /// <summary>
        /// 检测值（测量值）
        /// </summary>
        public string CheckValue { get; set; } = "";
        /// <summary>
        /// 合格标识（1：合格，0：不合格）
        /// </summary>
        public int QualityMark { get; set; } = 1;
        /// <summary>
        /// 检测单位
        /// </summary>
        public string Unit { get; set; }
    }
    #endregion
    #region 打印

    /// <summary>
    /// 打印任务总
    /// </summary>
    public class PrintTaskData
    {
        /// <summary>
        /// 打印模板
        /// </summary>
        public string printTemplete { get; set; } = "";
        /// <summary>
        /// 产品条码
        /// </summary>
        public string productCode { get; set; } = "";
        /// <summary>
        /// 生产日期
        /// </summary>
        public string printDate { get; set; } = "";
    }
    #endregion

}
