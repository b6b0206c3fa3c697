using System.Windows.Forms;
using DataLinkMesWork1;

namespace MisDataSaveDate
{
    /// <summary>
    /// 装配站校验方式
    /// </summary>
    public enum ModeCheckInventory
    {
        /// <summary>
        /// 不校验
        /// </summary>
        MODE_NONE,
        /// <summary>
        /// 校验时间和SN列表
        /// </summary>
        MODE_MARK_AND_TIME,
        /// <summary>
        /// 报OK时间
        /// </summary>
        MODE_TIME_ONLY,
        /// <summary>
        /// 校验SN列表
        /// </summary>
        MODE_MARK_ONLY
    }
    /// <summary>
    /// 数据盘点模式
    /// </summary>
    public enum ModeProcessSfc
    {
        /// <summary>
        /// 不处理
        /// </summary>
        MODE_NONE,
        /// <summary>
        /// 完成后过站(原先的逻辑)	
        /// </summary>
        MODE_COMPLETE_SFC_POST_DC,
        /// <summary>
        /// 进站
        /// </summary>
        MODE_START_SFC,
        /// <summary>
        /// 完成过站(分离拨出设备)
        /// </summary>
        MODE_PASS_SFC_POST_DC,
        /// <summary>
        /// 前站装配
        /// </summary>
        MODE_START_SFC_PRE_DC
    }
   

}
