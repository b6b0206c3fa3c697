using DeviceDriver_BasicData;
using DtWebApi;
using MesServerData;
using MesServerWork;
using MesWebFun_base;
using SupportClass;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MesServerWork
{
    /// <summary>
    /// 工位数据库交换系统的入口文件。功能如下
    /// 1、初始化哈希表，将公用配置信息保存在内存里，方便程序调用。
    /// 2、二次开发MES/CF数据管理系统
    /// 3、将整个功能整合到一起。
    /// </summary>
    public partial class MIS_BASE
    {
        #region 触发的方法

        /// <summary>
        /// Read once when the type is first used. asyncSendMessage appends "/" and the station
        /// name, so with a base topic T, station OP10 publishes to T/OP10. A missing setting leaves
        /// null, and string concatenation then yields "/OP10".
        /// </summary>
        public static string MqttTargetTopic = System.Configuration.ConfigurationManager.AppSettings["MqttTargetTopic"];

        public static DataTable BasicDataTagValue;
        public static DataTable BasicDataTagValueUpDown;

        #region 公用日志  公用记录
        /// <summary>
        /// Station name maps to the integer in column 是否通过监控系统保存数据; InitHashtableTagID fills it
        /// with one entry per row of BaseData_tagTable_OpName.
        /// </summary>
        public static Hashtable hashtable_tagTable_OpName_SaveData;//保存数据的工位
        /// <summary>
        /// TagID string maps to the column position (列位置); despite the name, the 变量排序 value goes
        /// into the ItemOrderBy table below instead.
        /// </summary>
        public static Hashtable hashtable_tagTable_TagID_TagOrderBy;//变量排序
        /// <summary>
        /// TagID string maps to 变量排序, filled in the same loop as the table above.
        /// </summary>
        public static Hashtable hashtable_tagTable_TagID_TagItemOrderBy;//变量排序
        /// <summary>
        /// TagID string maps to the integer in column 变量特点.
        /// </summary>
        public static Hashtable hashtable_tagTable_TagID_TagProperty;//测量数据类型
        /// <summary>
        /// Engine type code (int) maps to the ID column as a string; filled by
        /// InitHashtable_QualityData_GoodBad.
        /// </summary>
        public static Hashtable hashtable_EngineTypeID;
        public static Hashtable hashtableOpName_OpType;
        public static Hashtable hashtableOpName_LedID;//大屏幕代码
        /// <summary>
        /// Filled inside a try for each station, so a station whose port column is null or missing
        /// is simply absent from this table.
        /// </summary>
        public static Hashtable hashtableOpName_LedID_Port;//大屏幕显示产量端口
        public static Hashtable hashtableOpName_AndonID;//ANDON大屏幕代码
        public static Hashtable hashtableOpName_AndonID_Port;//ANDON大屏幕显示产量端口
        /// <summary>
        /// The printer flag and the printer port each come from a guarded column, so a station can
        /// be present in one of these two tables and missing from the other.
        /// </summary>
        public static Hashtable hashtableOpName_IsPrinter;
        public static Hashtable hashtableOpName_IsPrinter_Port;
        /// <summary>
        /// Target time, line type and computer flag are stored through Convert.ToString, so a null
        /// column becomes an empty string rather than failing.
        /// </summary>
        public static Hashtable hashtableOpName_TargetTime;//目标循环时间
        public static Hashtable hashtableOpName_LineType;//线体类型
        public static Hashtable hashtableOpName_IsHaveComputer;//是否有工位计算机
        public static Hashtable hashtableTagID_TagName;//TagName
        public static Hashtable hashtableTagID_OpName;
        public static Hashtable hashtableTagID_OpNameFrom;
        private static Hashtable hashtableTagID_OpName_Name;
        public static Hashtable hashtableTagID_ShaftID;
        public static Hashtable hashtableTagID_ItemValue;
        public static Hashtable hashtable_tagTable_TagID_TagTypeID_All;
        /// <summary>
        /// Per-station runtime state; InitHashtableTagID recreates these tables empty on each run.
        /// </summary>
        public static Hashtable m_MachineStatus_OpName;
        public static Hashtable m_WorkStart_OpName;
        public static Hashtable m_WorkStart_OpName_Time;
        public static Hashtable m_WorkStart_OpName_PartMoveDirection;
        public static Hashtable m_EngineTrace_OpName;
        public static Hashtable m_EngineTrace_OpName_Time;
        public static Hashtable m_QualityMask_OpName;
        public static Hashtable m_EngineNumberType_OpName;
        public static Hashtable m_EngineNumber_OpName;
        public static Hashtable m_OrderForm_OpName;
        public static Hashtable m_OperatorCode_OpName;
        /// <summary>
        /// Three-level map of station name to a table keyed by the TagID of each data source, whose
        /// values are tables of that source's TagIDs (key equals value).
        /// </summary>
        public static Hashtable hashtable_QualityData_GoodBad_MIS_OpName;//高低信号数据保存
        /// <summary>
        /// TagID as int maps to the column position as a string. The int keys do not match the
        /// string TagID keys of the tables above.
        /// </summary>
        public static Hashtable hashtable_QualityData_GoodBad_Index;//高低信号数据保存
        #endregion

        #region Mes服务器端计算――工位代码
        //MesS服务器计算―――工位代码
        public static Hashtable hashtable_MesServerCode;
        /// <summary>
        /// InitHashtable_MesServerCode replaces these fields with the tables from
        /// OpcDemo.GetHashtableList. hashtable_CheckMaterial, hashtable_PalletInfo and
        /// hashtable_IsConfirmOkGo are the exceptions and keep new empty tables.
        /// </summary>
        public static Hashtable hashtable_MesDll;
        public static Hashtable hashtable_IsAllowWork;
        public static Hashtable hashtable_IsConfirmOkGo;
        public static Hashtable hashtable_workStepProperty;//工位类型
        public static Hashtable hashtable_WorkGroupIndex;
        public static Hashtable hashtable_OpNameRepair;

        /// <summary>
        /// Per-station cache of the last engine handover. SaveMobyMessage only updates keys that
        /// already exist, and WebSubmit reads the engine ID back from here.
        /// </summary>
        public static Hashtable hashtable_EngineGetOver_EngineTypeID;
        public static Hashtable hashtable_EngineGetOver_EngineType;
        public static Hashtable hashtable_EngineGetOver_EngineID;
        public static Hashtable hashtable_EngineGetOver_OrderForm;
        public static Hashtable hashtable_QualityMesRead;
        public static Hashtable hashtable_CheckMaterial;
        public static Hashtable hashtable_PalletInfo;

        #endregion


        #region 栈板上下料

        /// <summary>
        /// Per-station timestamps, each seeded with the same startup instant by InitHashtableTagID.
        /// </summary>
        public static Hashtable m_MachineStatusPutOn_OpName_Time;
        public static Hashtable m_MachineStatusWorkOn_OpName_Time;
        public static Hashtable m_MachineStatusAlarm_OpName_Time;
        public static Hashtable m_MachineStatusNoPart_OpName_Time;
        public static Hashtable m_MachineStatusBlock_OpName_Time;
        public static Hashtable m_PartPalletStatus_OpName;
        public static Hashtable m_PartPalletStatus_OpName_Time;
        /// <summary>
        /// Per-station status values, each seeded with 0 for every station in the save-data station
        /// table.
        /// </summary>
        public static Hashtable m_MachineStatusPutOn_OpName;//正在上料
        public static Hashtable m_MachineStatusWorkOn_OpName;//正在加工
        public static Hashtable m_MachineStatusAlarm_OpName;//机床报警
        public static Hashtable m_MachineStatusNoPart_OpName;//卡物料
        public static Hashtable m_MachineStatusBlock_OpName;//机床停止
        #endregion
        /// <summary>
        /// Both tag-type collections are taken from OpcDemo.GetHashtableList by
        /// InitHashtable_MesServerCode.
        /// </summary>
        public static NameValueCollection hashtable_TagTypeDataType;//变量类型
        public static NameValueCollection hashtable_TagType;//变量类型
        /// <summary>
        /// Key is station name plus "_" plus tag type code, value is the TagID. Repeated keys
        /// accumulate values instead of being rejected.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection hashtable_TagTypeID_OpName_ToTagID;//变量类型

        public delegate void DemoHandler(object sender, CustomeEvetnArgs e); //近程调用，避免了 委托回调传值
        public static event MIS_BASE.DemoHandler OPCTagDataDemo;

        //设备综合效率计划单功能实现
        public delegate void MachinePlan_Invoke(string OpName, string MachineType, string PlanID); //近程调用，避免了 委托回调传值
        /// <summary>
        /// Set by InitMachinePlan; it holds the callback passed in there.
        /// </summary>
        public MachinePlan_Invoke machinePlan_Invoke;
        /// <summary>
        /// A Windows Forms timer, so its Tick is raised through a message loop rather than on a
        /// pool thread.
        /// </summary>
        Timer timer_Machine;
        /// <summary>
        /// The entry points lock on these objects separately, so repeated events of one kind run
        /// one at a time while different kinds can overlap.
        /// </summary>
        static object lockerBarcode = new object();
        static object lockerConfirmOkGo = new object();
        static object lockerEngineTypeGetOver_PLC_Work = new object();
        static object lockerFalseGO = new object();
        static object lockerMaterial_Insert = new object();
        static object lockerMesReadOver = new object();
        static object lockerWebSubmit = new object();
        static object lockerWorkStart = new object();



        /// <summary>
        /// Runs on a thread-pool thread queued by fun_Barcode, with the scanned code as TagValue.
        /// It registers the code against the station and tells the terminal to refresh its material
        /// list. It raises FixAllow on the PLC only when the PLC has handed over the engine type
        /// and the database reports the station's material complete; otherwise it posts a notice to
        /// the board.
        /// </summary>
        public static void Barcode(object e)
        {
            // Scans from all stations share this lock, so two scans cannot interleave their
            // database update and completeness check.
            lock (lockerBarcode)
            {
                try
                {
                    CustomeEvetnArgs eArgs = (CustomeEvetnArgs)e;
                    string OpName = eArgs.OpName;
                    // Convert.ToString returns an empty string for a null TagValue, and that empty
                    // code is passed on to the database lookup as is.
                    string LsBarcode = Convert.ToString(eArgs.TagValue);
                    string strValue = "";
                    int MaterialVerifyStatus;
                    bool MaterialExsit = false;
                    bool IsNeedMaterialCheck;
                    // Read before the database update. A failed read yields -1 and therefore
                    // false, which leads to the "PLC未传递机型" notice below.
                    Read_EngineGetOver_PLC(OpName, out IsNeedMaterialCheck);
                    // MaterialExsit reports whether the scanned code matched a known material. An
                    // unknown code ends the handler after the notice, without any PLC write.
                    bizFacade.BaseDataSystemMES.PartMaterial_DM_Update(OpName, LsBarcode, out MaterialExsit);
                    if (!MaterialExsit)
                    {
                        AsyncSendMessage_Notice(OpName, "条码无效,请确认");
                        return;
                    }
                    // Sent only after the code is accepted, so the terminal reloads a list that
                    // already includes this scan.
                    SendInfomation("MaterialList", "1", OpName);
                    // Status 1 means the material set is complete. Any other value leaves FixAllow
                    // untouched and asks for more scans.
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out MaterialVerifyStatus);//检查物料是否齐置，
                    // MaterialExsit is always true at this point, so this test depends only on
                    // IsNeedMaterialCheck, the EngineTypeGetOverPLC flag.
                    if (IsNeedMaterialCheck && MaterialExsit)
                    {
                        if (MaterialVerifyStatus == 1)
                        {
                            // The completed set is recorded before FixAllow rises, so the database
                            // already shows the verified state when the PLC is released.
                            bizFacade.BaseDataSystemMES.Material_Insert(OpName, 1);
                            Write_FixAllow(OpName, true);
                        }
                        else
                        {
                            AsyncSendMessage_Notice(OpName, "请扫描物料！");
                        }
                    }
                    else
                    {
                        AsyncSendMessage_Notice(OpName, "PLC未传递机型");
                    }
                }
                catch (Exception)
                {
                }
            }
        }//条码已经扫描完成

        /// <summary>
        /// Handles the PLC's ConfirmOkGo tag. Only a value of 1 acts (Convert.ToInt32 also maps
        /// boolean true to 1): the terminal refreshes its lists and MaterialVerifyOver is written
        /// true. Any other number does nothing, and a value that cannot convert is absorbed by the
        /// catch.
        /// </summary>
        public static void ConfirmOkGo(object e)//二次确认正常线
        {
            lock (lockerConfirmOkGo)
            {
                try
                {
                    CustomeEvetnArgs eArgs = (CustomeEvetnArgs)e;
                    string OpName = eArgs.OpName;
                    int plcAnswer = Convert.ToInt32(eArgs.TagValue);
                    if (plcAnswer == 1)
                    {
                        // The code string "24" with values "11" sends MaterialList=1 and then
                        // OrderFormList=1 to the terminal.
                        Sendmessage("24", "11", OpName);
                        // Tells the PLC that material verification is finished for this part.
                        Write_MaterialVerifyOver(OpName, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 读取检具是否允许开始加工
        /// </summary>
        /// <param name="OpName">工位名称</param>
        /// <param name="EngineTypeID">机型</param>
        /// <param name="EngineType">机型</param>
        /// <param name="EngineID">发动机编号</param>
        public static void EngineTypeGetOver_PLC_Work(string OpName, int EngineTypeID, string EngineType, string EngineID, int PartPallet_Code)
        {
            // Serialises engine-type handovers. Unlike the tag handlers, this method has no catch,
            // so a database or conversion exception propagates to the caller; when it is reached
            // from WebSubmit, the catch there absorbs it.
            lock (lockerEngineTypeGetOver_PLC_Work)
            {
                int laAnswer_PalletRepair = 0;
                // Starts at 1 but is overwritten by Read_PalletInfo before use, and later reused
                // for the material-completeness status, so its meaning changes partway through.
                int liQualityMask = 1;
                string lsOrderForm = "";
                // Zero or negative codes stop here with only a board notice. This includes a
                // replayed record whose stored code is 0 and a failed PLC read, which gives -1.
                if (EngineTypeID <= 0)
                {
                    AsyncSendMessage_Notice(OpName, "PLC传递机型为空");
                    return;
                }

                DataTable ldt = null;
                // Only the first matching row is used, and only for its order number. With no row
                // the order number stays empty and is stored that way.
                bizFacade.BaseDataSystemMES.GetEngineID_Select(OpName, EngineID, out ldt);
                if (ldt != null && ldt.Rows.Count > 0)
                {
                    lsOrderForm = Convert.ToString(ldt.Rows[0]["订单号"]);
                }
                //保持工位号机型到数据库中，当工位被清空机型后，备用的。
                bizFacade.BaseDataSystemMES.OpName_MIS_MOBY_Insert(OpName, lsOrderForm, EngineTypeID, EngineType, EngineID,
                    PartPallet_Code, 0, 0, "");

                // Mirrors the same values into the in-memory EngineGetOver tables, from which
                // WebSubmit later takes the engine ID.
                SaveMobyMessage(OpName, EngineTypeID, EngineType, EngineID, lsOrderForm);
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                // Refreshes the terminal views ShowMoby, ProcessList, MaterialList and PicShow, in
                // that order, each with value 1.
                Sendmessage("5123", "1111", OpName);
                // The PalletInfo tag, not the QualityMask tag, feeds liQualityMask. A failed read
                // gives -1 and takes the material branch below.
                Read_PalletInfo(OpName, out liQualityMask);
                Read_RepairStatus_PLC(OpName, out laAnswer_PalletRepair);
                // Both values reach the terminal before any PLC decision, so the screen shows
                // pallet and repair state even when the material check then holds the part.
                SendInfomation("QualityMask", Convert.ToString(liQualityMask), OpName);
                SendInfomation("RepairPartStatusPLC", Convert.ToString(laAnswer_PalletRepair), OpName);

                // PalletInfo 2 skips the material check: MaterialVerifyOver is set and the
                // terminal shows the NG release. For example, PalletInfo 2 sends QualityMask=2,
                // writes MaterialVerifyOver true and sends NgGO=1, while PalletInfo 0 or -1 goes
                // through the completeness check.
                if (liQualityMask == 2)
                {
                    Write_MaterialVerifyOver(OpName, true);
                    SendInfomation("NgGO", "1", OpName);
                }
                else//提示物料扫描
                {
                    bizFacade.BaseDataSystemMES.MaterialPush_EngineIDStatus_Insert(OpName);//批量工位如果中途提前机型，此时机型正常，物料检查临时正常
                    // Overwrites liQualityMask with the completeness status. A status of 1 raises
                    // FixAllow; anything else posts the scan notice and leaves the PLC waiting for
                    // Barcode or Material_Insert.
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out liQualityMask);//检查物料是否齐置，
                    if (liQualityMask == 1)
                    {
                        Write_FixAllow(OpName, true);
                    }
                    else
                    {
                        AsyncSendMessage_Notice(OpName, "请扫描物料！");
                    }
                }
            }
        }

        /// <summary>
        /// Updates the per-station EngineGetOver cache. Each table is only updated where it already
        /// has the station as a key. A station missing from the tables supplied by
        /// OpcDemo.GetHashtableList gets nothing stored, and WebSubmit then uses an empty engine ID
        /// for it.
        /// </summary>
        private static void SaveMobyMessage(string OpName, int engineTypeID, string engineType, string engineID, string orderForm)
        {
            // Only the first table is checked, because InitHashtable_MesServerCode assigns all
            // four together.
            if (hashtable_EngineGetOver_EngineTypeID == null)
            {
                InitHashtable_MesServerCode();
            }

            if (hashtable_EngineGetOver_EngineTypeID.ContainsKey(OpName))
            {
                hashtable_EngineGetOver_EngineTypeID[OpName] = engineTypeID;
            }

            if (hashtable_EngineGetOver_EngineType.ContainsKey(OpName))
            {
                hashtable_EngineGetOver_EngineType[OpName] = engineType;
            }

            if (hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
            {
                hashtable_EngineGetOver_EngineID[OpName] = engineID;
            }

            if (hashtable_EngineGetOver_OrderForm.ContainsKey(OpName))
            {
                hashtable_EngineGetOver_OrderForm[OpName] = orderForm;
            }
        }

        /// <summary>
        /// Replays the engine-type handover from the record that EngineTypeGetOver_PLC_Work stored
        /// with OpName_MIS_MOBY_Insert. A repaired part therefore goes through the same pallet,
        /// repair and material steps as a fresh one. Only the type code, type, engine ID and pallet
        /// number are passed on.
        /// </summary>
        private static void IsNeedRepaire_OK(string OpName)
        {
            string LsOrderForm = "";
            int engineTypeID = 0;
            string engineType = "";
            string engineID = "";
            int PalletMobyReadOver = 0;
            string LsEngineDate = "";
            string LsPalletCode = "";
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(OpName, out LsOrderForm, out engineTypeID, out engineType, out engineID, out LsPalletCode, out PalletMobyReadOver, out LsEngineDate);
            // The stored pallet serial is text; an empty or non-numeric one counts as 0 (the
            // table's default), so the replay still runs.
            int.TryParse(LsPalletCode, out int palletNo);
            EngineTypeGetOver_PLC_Work(OpName, engineTypeID, engineType, engineID, palletNo);
        }

        /// <summary>
        /// Performs the same steps as ConfirmOkGo, triggered by the FalseGO tag. It takes
        /// lockerConfirmOkGo, so this handler and ConfirmOkGo never run at the same time.
        /// </summary>
        public static void FalseGO(object e)
        {
            lock (lockerConfirmOkGo)
            {
                try
                {
                    CustomeEvetnArgs eArgs = (CustomeEvetnArgs)e;
                    string OpName = eArgs.OpName;
                    int plcAnswer = Convert.ToInt32(eArgs.TagValue);
                    if (plcAnswer == 1)
                    {
                        Sendmessage("24", "11", OpName);
                        Write_MaterialVerifyOver(OpName, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Unlike Barcode, this sends MaterialList/OrderFormList and writes MaterialVerifyOver before
        /// raising FixAllow.
        /// </summary>
        public static void Material_Insert(string OpName)
        {
            lock (lockerMaterial_Insert)
            {
                try
                {
                    int MaterialVerifyStatus;
                    // The completeness check runs before the PLC flag is read. Nothing is written
                    // unless both agree, meaning the flag is true and the status is 1.
                    bizFacade.BaseDataSystemMES.MesServer_Judge_IsCanWork(OpName, out MaterialVerifyStatus);//检查物料是否齐置，    
                    bool IsNeedMaterialCheck;
                    Read_EngineGetOver_PLC(OpName, out IsNeedMaterialCheck);
                    if (IsNeedMaterialCheck && MaterialVerifyStatus == 1)
                    {
                        // Writes happen in this order: database record, terminal refresh,
                        // MaterialVerifyOver, then FixAllow. The PLC therefore sees verification
                        // complete before it is allowed to proceed.
                        bizFacade.BaseDataSystemMES.Material_Insert(OpName, 1);
                        Sendmessage("24", "11", OpName);
                        Write_MaterialVerifyOver(OpName, true);
                        Write_FixAllow(OpName, true);
                    }
                    else
                    {
                        // A false EngineTypeGetOverPLC flag, including a failed read, also lands
                        // here. It shows the scan notice, not the missing-type notice that Barcode
                        // gives in the same case.
                        AsyncSendMessage_Notice(OpName, "请扫描物料！");
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 检测值显示完成，启动OK/NG按钮
        /// </summary>
        /// <param name="e"></param>
        public static void MesReadOver(object e)
        {
            lock (lockerMesReadOver)
            {
                try
                {
                    CustomeEvetnArgs eArgs = (CustomeEvetnArgs)e;
                    string OpName = eArgs.OpName;
                    string tagValue = eArgs.TagValue.ToString();
                    // Accepts the text "1" or "true" in any casing. A null TagValue throws at
                    // ToString, and the catch absorbs it.
                    if (tagValue == "1" | tagValue.ToLower() == "true")
                    {
                        int qualityMask;
                        Read_QualityMask(OpName, out qualityMask);
                        // The terminal receives "1&" followed by the mask, for example "1&1" for a
                        // good part or "1&-1" when the read failed.
                        SendInfomation("ShowTimelyQuality", "1&" + qualityMask, OpName);
                        if (qualityMask == 1)
                        {
                            // A quality mask of 1 releases the part as good. Any other value,
                            // including -1 from a failed read, releases it on the NG path.
                            Write_ConfirmOkGo(OpName, true);
                        }
                        else
                        {
                            Write_FalseGO(OpName, true);
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region 网络发送
        /// <summary>
        /// 异步发送报警消息到看板。
        /// </summary>
        /// <param name="opname">工位号</param>
        /// <param name="notice">报警信息。</param>
        private static void AsyncSendMessage_Notice(string opname, string notice)
        {
            // The notice text is stored in the database only. The broadcast itself carries the
            // value 1, for example "MES|Notice|OP10|1" for station OP10.
            bizFacade.BaseDataSystemMES.Web_Notice_Insert(opname, notice);
            string WordMessage = "MES|Notice|" + opname + "|1";
            asyncSendMessage(WordMessage);
        }

        /// <summary>
        /// Builds "MES|Command|OpName|Value", with the value last even though it is the second
        /// parameter. For example, SendInfomation("QualityMask", "2", "OP10") sends
        /// "MES|QualityMask|OP10|2". It returns whatever reply the web-socket interface gave.
        /// </summary>
        private static string SendInfomation(string Command, string Value, string OpName)
        {
            string Message = "MES|" + Command + "|" + OpName + "|" + Value;
            return AsyncSendMessage(Message);
        }
        //发送消息
        private static string AsyncSendMessage(string Message)
        {
            return asyncSendMessage(Message);
        }

  


        /// <summary>
        /// Pairs each command character with the character at the same index of Value, so Value
        /// must be at least as long as MessageNums. For example, "24" with "11" sends
        /// MaterialList=1 and OrderFormList=1.
        /// </summary>
        internal static void Sendmessage(string MessageNums, string Value, string OpName)
        {
            for (int i = 0; i < MessageNums.Length; i++)
            {
                // Value[i] throws IndexOutOfRangeException when Value is shorter than MessageNums.
                // There is no catch here, so the caller's handler absorbs it after the earlier
                // characters have already been sent.
                Sendmessage(MessageNums[i], Value[i].ToString(), OpName);
            }
        }

        /// <summary>
        /// Maps one command character to a terminal message: 1 ProcessList, 2 MaterialList, 3
        /// PicShow, 4 OrderFormList, 5 ShowMoby, 6 MaterialCheckPosition, 7 WorkStart, 9
        /// ConfirmOkGo, a FixAllow. For "8" or any other character nothing is sent and an empty
        /// string is returned.
        /// </summary>
        private static string Sendmessage(Char Num, string Value, string OpName)
        {
            string Message;
            string Result = "";
            switch (Num)
            {
                case '1':
                    Message = "MES|ProcessList|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '2':
                    Message = "MES|MaterialList|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '3':
                    Message = "MES|PicShow|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '4':
                    Message = "MES|OrderFormList|" + OpName + "|" + Value;
                    AsyncSendMessage(Message);
                    break;
                case '5':
                    Message = "MES|ShowMoby|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '6':
                    Message = "MES|MaterialCheckPosition|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '7':
                    Message = "MES|WorkStart|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case '8':
                    break;
                case '9':
                    Message = "MES|ConfirmOkGo|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
                case 'a':
                    Message = "MES|FixAllow|" + OpName + "|" + Value;
                    Result = AsyncSendMessage(Message);
                    break;
            }
            return Result;
        }
        #endregion

        //发送实际计数
        private void SendActuallyCount(string OpName, int tagValue)
        {
            // Only a tag value of 0 triggers the count. The count and takt time are joined with
            // "&", so 120 parts at 45 gives "MES|ActuallyCount|OP10|120&45".
            if (tagValue == 0)
            {
                try
                {
                    int actuallyCount = 0, taktTime = 0;
                    bizFacade.BaseDataSystemMES.OpNameCount_New(OpName, out actuallyCount, out taktTime);
                    string WordMessage = "MES|ActuallyCount|" + OpName + "|" + actuallyCount.ToString() + "&" + taktTime.ToString();
                    AsyncSendMessage(WordMessage);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 网页提交的数据
        /// </summary>
        /// <param name="e"></param>
        public static void WebSubmit(object e)
        {
            // Every web command from every station is handled under this one lock. A slow command
            // such as ResetDevice, which sleeps for one second, therefore delays all the others.
            lock (lockerWebSubmit)
            {
                try
                {
                    CustomeEvetnArgs cuArgs = (CustomeEvetnArgs)e;
                    string OpName = cuArgs.OpName;
                    string tagvalue = Convert.ToString(cuArgs.TagValue);
                    // TagValue must be exactly "command|payload"; text with no "|" or with more
                    // than one is ignored. For example, "OnLineState|1" gives cmd "OnLineState"
                    // and payload "1".
                    string[] messageSubStr = tagvalue.Split('|');
                    int iLen = messageSubStr.Length;
                    if (iLen != 2)
                        return;
                    string cmd = messageSubStr[0];
                    string tagStr = messageSubStr[1];
                    // arrayLen counts the "&"-separated parts of the payload. Commands that need a
                    // single value return when it is above 1, so "Barcode|A&B" is dropped.
                    string[] tagValueAry = tagStr.Split('&');
                    int arrayLen = tagValueAry.Length;
                    string lsEngineID = "";
                    // Loads the MES tables on demand if initialisation has not run, so the engine
                    // ID lookup below does not hit a null table.
                    if (hashtable_EngineGetOver_EngineTypeID == null)
                    {
                        InitHashtable_MesServerCode();
                    }
                    // Uses the engine ID last cached by SaveMobyMessage for this station, or an
                    // empty string when none was cached.
                    if (hashtable_EngineGetOver_EngineID.ContainsKey(OpName))
                    {
                        lsEngineID = hashtable_EngineGetOver_EngineID[OpName].ToString();
                    }
                    // The new argument object carries only the payload, not the whole
                    // "command|payload" text, so Barcode receives the scanned code alone.
                    CustomeEvetnArgs leCustomeEvetnArgs = new CustomeEvetnArgs();
                    leCustomeEvetnArgs.OpName = OpName;
                    leCustomeEvetnArgs.TagValue = tagStr;
                    switch (cmd)
                    {

                        case "Barcode"://条码 
                            if (arrayLen > 1)
                                return;
                            // Queued to the thread pool, so WebSubmit returns and releases its
                            // lock before the barcode is processed.
                            fun_Barcode(leCustomeEvetnArgs);

                            break;
                        case "ConfirmOkGo"://二次确认正常线与Web_NG放行
                            // Deletes any NG record for the current engine, then sets the OK
                            // release and clears the NG release, so this command never leaves both
                            // set.
                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, lsEngineID);
                            Write_ConfirmOkGo(OpName, true);
                            Write_FalseGO(OpName, false);
                            break;
                        case "FalseGO":
                            // Deletes the NG record but still releases on the NG path. NgGO below
                            // differs only in inserting an NG record instead.
                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Delete(OpName, lsEngineID);

                            Write_FalseGO(OpName, true);
                            Write_ConfirmOkGo(OpName, false);

                            break;
                        case "NgGO":
            
                            // Inserts an NG record for the current engine with two empty extra
                            // fields, then releases on the NG path and clears the OK release.
                            bizFacade.BaseDataSystemMES.BaseData_tagTable_Engine_IsNG_Insert(OpName, lsEngineID,"","");
                            Write_FalseGO(OpName, true);
                            Write_ConfirmOkGo(OpName, false);

                            break;
                        case "OnLineState":
                            try
                            {
                                if (arrayLen > 1)
                                    return;
                                // Codes up to 2 are stored and written, zero and negatives
                                // included; 3 or more is ignored. A non-numeric payload is
                                // absorbed by this inner catch. For example, "OnLineState|1"
                                // updates the database and then writes Int16 1 to the PLC.
                                int code = Convert.ToInt32(tagStr);
                                if (code <= 2)
                                {
                                    bizFacade.BaseDataSystemMES.IsOnLine_Update(OpName, tagStr);
                                    Write_OnLineState(OpName, Convert.ToInt32(tagStr));
                                }
                            }
                            catch
                            { }
                            break;
                        case "Reset":
                            SetMoby(OpName);
                            break;
                        case "FixAllow":
                            // Writing false and then true makes the flag change even when it was
                            // already true, so the PLC sees a new rising edge.
                            Write_FixAllow(OpName, false);
                            Write_FixAllow(OpName, true);
                            break;
                        case "IsAutoGetEngineID":
                            if (arrayLen > 1)
                                return;
                            Write_IsAutoGetEngineID(OpName, Convert.ToInt32(tagStr));
                            break;
                        case "PartPalletGoOver":
                            int PartPalletGoOver;
                            // Writes back 1 when the tag reads exactly 1, and 0 otherwise. A
                            // failed read (-1) or any other value therefore resets the tag to 0.
                            Read_PartPalletGoOver(OpName, out PartPalletGoOver);
                            if (PartPalletGoOver == 1)
                            {
                                Write_PartPalletGoOver(OpName, 1);
                            }
                            else
                            {
                                Write_PartPalletGoOver(OpName, 0);
                            }
                            break;
                        case "SetMoby"://机型功能与Reset一样
                            SetMoby(OpName);
                            break;
                        case "RepairUplineMES":
                            Write_RepairUpline_MES(OpName, true);
                            break;
                        case "CancelRepair":
                            break;
                        case "PartPalletCode":
                            break;
                        case "WritePartPalletCode":
                            if (arrayLen > 1)
                                return;
                            // The value is narrowed to Int16 inside Write_PalletCode, so a code
                            // above 32767 throws and the outer catch absorbs it.
                            Write_PalletCode(OpName, Convert.ToInt32(tagStr));
                            break;
                        case "Normal":
                            // Normal and UnNormal are written as a complementary pair in both
                            // commands.
                            Write_Normal(OpName, 1);
                            Write_UnNormal(OpName, 0);
                            break;
                        case "UnNormal":
                            Write_Normal(OpName, 0);
                            Write_UnNormal(OpName, 1);
                            break;
                        case "ResetDevice":
                            // Pulses the PartLoadFinish tag, which Write_ResetDevice drives, high
                            // for one second while still holding the WebSubmit lock.
                            Write_ResetDevice(OpName, true);
                            System.Threading.Thread.Sleep(1000);
                            Write_ResetDevice(OpName, false);
                            break;
                        case "IsNeedRepaire":
                            // Payload 1 marks the pallet for repair (PalletInfo 3), confirms the
                            // pallet update and replays the stored engine handover. Payload 0 only
                            // confirms the update and sets MaterialVerifyOver. Other numbers do
                            // nothing, and non-numeric text throws into the outer catch.
                            if (Convert.ToInt32(tagStr) == 1)
                            {
                                Write_PalletInfo(OpName, 3);
                                Write_UpdatePalletOK(OpName, true);
                                IsNeedRepaire_OK(OpName);

                            }
                            else if (Convert.ToInt32(tagStr) == 0)
                            {
                                Write_UpdatePalletOK(OpName, true);
                                Write_MaterialVerifyOver(OpName, true);

                            }
                            else
                            {

                            }
                            break;
                        case "ContinueMatch":
                            bizFacade.BaseDataSystemMES.QualityVerifyStatus_Hash_Write(OpName, true);
                            break;
                        case "IniSingalToWeb":
                            InitializeSignalToWeb(OpName);
                            break;
                        case "Reset_Engine":
                            SetMoby(OpName);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        public static void fun_Barcode(CustomeEvetnArgs e)
        {
            // Runs Barcode on a thread-pool thread with this argument and returns at once;
            // exceptions inside Barcode are caught there.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Barcode), e);
        }

        /// <summary>
        /// Resets a station in four steps: clear the MES-side PLC flags, reprocess the engine-type
        /// step in the database, refresh the terminal views with "5123"/"1111", then pulse the
        /// reset tag for one second. It is reached from the Reset, SetMoby and Reset_Engine web
        /// commands. An exception stops the sequence at that step without any notice.
        /// </summary>
        private static void SetMoby(string OpName)
        {
            try
            {
                Write_ClearMesMoby(OpName);
                bizFacade.BaseDataSystemMES.MesServer_Process_EngineTypeOver(OpName);
                Sendmessage("5123", "1111", OpName);
                Write_ResetDevice(OpName, true);
                System.Threading.Thread.Sleep(1000);
                Write_ResetDevice(OpName, false);
            }
            catch
            { }
        }
        #region PLC数据读取和工位信息写入PLC

        /// <summary>
        /// Rebuilds a terminal's view from the live PLC flags. Only flags that read true are sent,
        /// each with value 1. A false or failed read sends nothing, so the terminal keeps whatever
        /// it showed before for that signal.
        /// </summary>
        private static void InitializeSignalToWeb(string Opname)
        {
            bool WorkStart, FixAllow, EngineGetOver, MaterialVerifyOver;
            Read_WorkStart(Opname, out WorkStart);
            Read_FixAllow(Opname, out FixAllow);
            Read_EngineGetOver_PLC(Opname, out EngineGetOver);
            Read_MaterialVerifyOver(Opname, out MaterialVerifyOver);
            if (WorkStart)
            {
                SendInfomation("WorkStart", Convert.ToString(Convert.ToInt32(WorkStart)), Opname);
            }
            // When the engine type has been handed over, the four engine views are refreshed as
            // well.
            if (EngineGetOver)
            {
                SendInfomation("EngineTypeGetOverPLC", Convert.ToString(Convert.ToInt32(EngineGetOver)), Opname);
                Sendmessage("5123", "1111", Opname);
            }
            if (FixAllow)
            {
                SendInfomation("FixAllow", Convert.ToString(Convert.ToInt32(FixAllow)), Opname);
            }
            if (MaterialVerifyOver)
            {
                SendInfomation("MaterialVerifyOver", Convert.ToString(Convert.ToInt32(MaterialVerifyOver)), Opname);
            }
        }

        public static void WorkStart(object e)//工位开始
        {
            lock (lockerWorkStart)
            {
                try
                {
                    CustomeEvetnArgs eArgs = (CustomeEvetnArgs)e;
                    string OpName = eArgs.OpName;
                    int WorkStart = Convert.ToInt32(eArgs.TagValue);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Creates the MES tables, then points most fields at the Hashtables returned by
        /// OpcDemo.GetHashtableList. Those fields and the returned list then share the same
        /// objects, so changes made through either are visible to both. Calling this again fetches
        /// the list again and relinks every field.
        /// </summary>
        public static void InitHashtable_MesServerCode()
        {
            hashtable_MesServerCode = new Hashtable();
            hashtable_IsAllowWork = new Hashtable();
            hashtable_WorkGroupIndex = new Hashtable();
            hashtable_QualityMesRead = new Hashtable();
            hashtable_CheckMaterial = new Hashtable();
            hashtable_PalletInfo = new Hashtable();
            hashtable_IsConfirmOkGo = new Hashtable();
            hashtable_MesDll = new Hashtable();
            HashtableList hashtableList = OpcDemo.GetHashtableList();
            hashtable_EngineGetOver_EngineTypeID = hashtableList.hashtable_EngineGetOver_EngineTypeID;
            hashtable_EngineGetOver_EngineType = hashtableList.hashtable_EngineGetOver_EngineType;
            hashtable_EngineGetOver_EngineID = hashtableList.hashtable_EngineGetOver_EngineID;
            hashtable_EngineGetOver_OrderForm = hashtableList.hashtable_EngineGetOver_OrderForm;
            // InitHashtableTagID replaces this field with a new empty table right after calling
            // this method, so after full initialisation it no longer refers to the list's table.
            hashtableOpName_OpType = hashtableList.hashtableOpName_OpType;
            hashtable_OpNameRepair = hashtableList.hashtable_OpNameRepair;
            hashtable_MesServerCode = hashtableList.hashtable_MesServerCode;
            hashtable_MesDll = hashtableList.hashtable_MesDll;
            hashtable_TagTypeDataType = hashtableList.hashtable_TagTypeDataType;
            hashtable_TagType = hashtableList.hashtable_TagType;
            hashtable_OpNameRepair = hashtableList.hashtable_OpNameRepair;
            hashtable_workStepProperty = hashtableList.hashtable_workStepProperty;
            hashtable_QualityMesRead = hashtableList.hashtable_QualityMesRead;
            hashtable_IsAllowWork = hashtableList.hashtable_IsAllowWork;
            hashtable_WorkGroupIndex = hashtableList.hashtable_WorkGroupIndex;
        }
        /// <summary>
        /// 每个机床监控信号的保存数据库的工位号Index结构
        /// </summary>
        private void InitHashtable_QualityData_GoodBad()
        {
            string value;
            int key;
            // Hashtable.Add throws ArgumentException on a duplicate key, so a repeated TagID or
            // engine type code in these queries aborts initialisation. This first query is not
            // checked for null.
            DataTable dt = bizFacade.BaseDataSystemMES.BaseData_tagTable_All_B5A();//高低信号是否含有该机床计算机
            hashtable_QualityData_GoodBad_Index = new Hashtable();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Keys here are int, while InitHashtableTagID keys its tag tables by TagID string.
                // Hashtable treats 5 and "5" as different keys, so lookups must use the matching
                // type.
                key = Convert.ToInt32(dt.Rows[i]["TagID"]);
                value = dt.Rows[i]["列位置"].ToString();
                hashtable_QualityData_GoodBad_Index.Add(key, value);
            }

            //发动机机型代码
            hashtable_EngineTypeID = new Hashtable();
            dt = bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_EngineTypeID();//保存高低信号的工位集合
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                key = Convert.ToInt32(dt.Rows[i]["发动机机型代码"]);
                value = dt.Rows[i]["ID"].ToString();
                hashtable_EngineTypeID.Add(key, value);
            }

            // Builds the three-level map. For example, station OP10 with a source of TagID 12
            // covering tags 30 and 31 gives [OP10][12] = {30:30, 31:31}.
            hashtable_QualityData_GoodBad_MIS_OpName = new Hashtable();
            DataTable dt_1 = bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_GoodBad_MIS_OpName_B5A();//保存高低信号的工位集合
            if (dt_1 != null)
            {
                Hashtable hashtableTable;

                DataTable dt_2;
                DataTable dt_3;
                string strOpName, strOpTable;
                Hashtable hashtableFinal;
                for (int i = 0; i < dt_1.Rows.Count; i++)
                {
                    hashtableTable = new Hashtable();
                    strOpName = dt_1.Rows[i]["工位号"].ToString();
                    dt_2 = bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_GoodBad_MIS_OpName(strOpName);
                    // A null second query leaves the station with an empty inner table, which is
                    // still added below.
                    if (dt_2 != null)
                    {
                        for (int j = 0; j < dt_2.Rows.Count; j++)
                        {
                            strOpTable = dt_2.Rows[j]["数据来源"].ToString();
                            dt_3 = bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_GoodBad_MIS_OpName(strOpName, strOpTable);
                            //存储每个Optable的TagID名称
                            hashtableFinal = new Hashtable();

                            // A null third query still adds the source, with an empty TagID set.
                            if (dt_3 != null)
                            {
                                for (int k = 0; k < dt_3.Rows.Count; k++)
                                {
                                    key = Convert.ToInt32(dt_3.Rows[k]["TagID"]);
                                    hashtableFinal.Add(key, key);
                                }
                            }
                            //保存工位号+数据表
                            key = Convert.ToInt32(dt_2.Rows[j]["TagID"]);
                            hashtableTable.Add(key, hashtableFinal);

                        }
                    }
                    hashtable_QualityData_GoodBad_MIS_OpName.Add(strOpName, hashtableTable);//工位和gangID数组
                }
            }
        }
        /// <summary>
        /// Builds all in-memory lookup and state tables from the database. Order matters here: the
        /// two loaders run first, then every other table is recreated empty, which also replaces
        /// the hashtableOpName_OpType link set by InitHashtable_MesServerCode. A second call
        /// rebuilds everything from scratch rather than adding to the existing tables.
        /// </summary>
        public void InitHashtableTagID()//tagTable1
        {

            InitHashtable_QualityData_GoodBad();
            InitHashtable_MesServerCode();
            hashtable_tagTable_TagID_TagOrderBy = new Hashtable();
            hashtable_tagTable_TagID_TagItemOrderBy = new Hashtable();
            hashtable_tagTable_TagID_TagProperty = new Hashtable();
            hashtable_tagTable_OpName_SaveData = new Hashtable();
            m_MachineStatus_OpName = new Hashtable();
            m_EngineTrace_OpName = new Hashtable();
            m_EngineTrace_OpName_Time = new Hashtable();
            m_QualityMask_OpName = new Hashtable();
            hashtableOpName_TargetTime = new Hashtable();
            hashtableOpName_LineType = new Hashtable();
            hashtableOpName_IsHaveComputer = new Hashtable();
            m_EngineNumberType_OpName = new Hashtable();
            m_EngineNumber_OpName = new Hashtable();
            m_OrderForm_OpName = new Hashtable();
            m_OperatorCode_OpName = new Hashtable();
            hashtableTagID_TagName = new Hashtable();
            hashtableTagID_OpName = new Hashtable();
            hashtableTagID_OpNameFrom = new Hashtable();
            hashtableTagID_OpName_Name = new Hashtable();
            hashtableTagID_ShaftID = new Hashtable();
            hashtableTagID_ItemValue = new Hashtable();
            hashtable_tagTable_TagID_TagTypeID_All = new Hashtable();
            hashtableOpName_OpType = new Hashtable();
            hashtableOpName_LedID = new Hashtable();
            hashtableOpName_LedID_Port = new Hashtable();
            hashtableOpName_AndonID = new Hashtable();
            hashtableOpName_AndonID_Port = new Hashtable();
            hashtableOpName_IsPrinter = new Hashtable();
            hashtableOpName_IsPrinter_Port = new Hashtable();
            m_WorkStart_OpName_Time = new Hashtable();
            m_WorkStart_OpName = new Hashtable();
            m_MachineStatusPutOn_OpName_Time = new Hashtable();
            m_MachineStatusPutOn_OpName = new Hashtable();
            m_MachineStatusWorkOn_OpName_Time = new Hashtable();
            m_MachineStatusWorkOn_OpName = new Hashtable();
            m_MachineStatusAlarm_OpName_Time = new Hashtable();
            m_MachineStatusAlarm_OpName = new Hashtable();
            m_MachineStatusNoPart_OpName_Time = new Hashtable();
            m_MachineStatusNoPart_OpName = new Hashtable();
            m_MachineStatusBlock_OpName_Time = new Hashtable();
            m_MachineStatusBlock_OpName = new Hashtable();
            m_WorkStart_OpName_PartMoveDirection = new Hashtable();
            m_PartPalletStatus_OpName_Time = new Hashtable();
            m_PartPalletStatus_OpName = new Hashtable();
            hashtable_TagTypeID_OpName_ToTagID = new NameValueCollection();


            string tagID, tagName, opName, shaftID, lsItemValue;
            int TagTypeID, tagItemOrderBy, itemProperty, columnLocation;
            //基础数据表
            DateTime dtime_Now = DateTime.Now;
            DataTable dt_Tags;
            dt_Tags = bizFacade.BaseDataSystemMES.BaseData_tagTable_All();
            // Each row must have a unique TagID. A repeat makes Add throw and leaves the remaining
            // tables half filled, and Convert.ToInt32 on a DBNull numeric column also throws.
            for (int i = 0; i < dt_Tags.Rows.Count; i++)
            {
                tagID = dt_Tags.Rows[i]["TagID"].ToString();
                tagName = Convert.ToString(dt_Tags.Rows[i]["TagName"]);
                opName = Convert.ToString(dt_Tags.Rows[i]["工位号"]);
                shaftID = Convert.ToString(dt_Tags.Rows[i]["测量位置"]);
                lsItemValue = Convert.ToString(dt_Tags.Rows[i]["测量项目"]);
                TagTypeID = Convert.ToInt32(dt_Tags.Rows[i]["变量类型代码"]);
                tagItemOrderBy = Convert.ToInt32(dt_Tags.Rows[i]["变量排序"]);
                itemProperty = Convert.ToInt32(dt_Tags.Rows[i]["变量特点"]);
                columnLocation = Convert.ToInt32(dt_Tags.Rows[i]["列位置"]);
                hashtableTagID_TagName.Add(tagID, tagName);
                hashtableTagID_OpName.Add(tagID, opName);
                hashtableTagID_ShaftID.Add(tagID, shaftID);
                hashtableTagID_ItemValue.Add(tagID, lsItemValue);
                hashtable_tagTable_TagID_TagTypeID_All.Add(tagID, TagTypeID);
                hashtable_tagTable_TagID_TagItemOrderBy.Add(tagID, tagItemOrderBy);
                hashtable_tagTable_TagID_TagProperty.Add(tagID, itemProperty);
                // The column position (列位置) goes into TagOrderBy, while 变量排序 went into
                // TagItemOrderBy above.
                hashtable_tagTable_TagID_TagOrderBy.Add(tagID, columnLocation);
            }
            //保存数据工位表
            dt_Tags = bizFacade.BaseDataSystemMES.BaseData_tagTable_OpName();
            // Columns in this first part of the loop are converted outside any try, so a DBNull in
            // an Int32 column or a repeated station ends initialisation. The port, Andon and
            // printer columns further down are each guarded.
            for (int i = 0; i < dt_Tags.Rows.Count; i++)
            {
                //保存数据的工位
                hashtable_tagTable_OpName_SaveData.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToInt32(dt_Tags.Rows[i]["是否通过监控系统保存数据"]));
                hashtableOpName_TargetTime.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToString(dt_Tags.Rows[i]["目标循环时间"]));
                hashtableOpName_LineType.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToString(dt_Tags.Rows[i]["线体类型"]));
                hashtableOpName_IsHaveComputer.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToString(dt_Tags.Rows[i]["是否有工位计算机"]));

                hashtableOpName_OpType.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToInt32(dt_Tags.Rows[i]["工位上下线类型"]));

                hashtableOpName_LedID.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                    Convert.ToInt32(dt_Tags.Rows[i]["大屏幕代码"]));


                // Each listed station gets an entry in every state table, with status 0 and the
                // load time.
                m_WorkStart_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_WorkStart_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);

                m_MachineStatusPutOn_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_MachineStatusPutOn_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);

                m_MachineStatusWorkOn_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_MachineStatusWorkOn_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);

                m_MachineStatusAlarm_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_MachineStatusAlarm_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);

                m_MachineStatusNoPart_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_MachineStatusNoPart_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);


                m_MachineStatusBlock_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_MachineStatusBlock_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);






                m_WorkStart_OpName_PartMoveDirection.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);

                m_PartPalletStatus_OpName_Time.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), dtime_Now);
                m_PartPalletStatus_OpName.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]), 0);
                // Each optional column has its own try, so a missing column or null value leaves
                // only that station out of that one table.
                try
                {
                    hashtableOpName_LedID_Port.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                        Convert.ToInt32(dt_Tags.Rows[i]["大屏幕显示产量端口"]));
                }
                catch
                { }
                try
                {
                    hashtableOpName_AndonID.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                        Convert.ToInt32(dt_Tags.Rows[i]["大屏幕显示Andon大屏幕代码"]));
                }
                catch
                { }
                try
                {
                    hashtableOpName_AndonID_Port.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                        Convert.ToInt32(dt_Tags.Rows[i]["大屏幕显示Andon端口"]));
                }
                catch
                { }
                try
                {
                    hashtableOpName_IsPrinter.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                       Convert.ToInt32(dt_Tags.Rows[i]["是否有打印机"]));
                }
                catch
                { }
                try
                {
                    hashtableOpName_IsPrinter_Port.Add(Convert.ToString(dt_Tags.Rows[i]["工位号"]),
                        Convert.ToInt32(dt_Tags.Rows[i]["打印机通讯端口"]));
                }
                catch
                { }
            }

            dt_Tags = bizFacade.BaseDataSystemMES.BaseData_tagTable_OpcServerMES_ALL_CF();
            int k = 0;
            while (k < dt_Tags.Rows.Count)
            {
                try
                {
                    //收集信号可能有重复的，偏门的信号
                    hashtable_TagTypeID_OpName_ToTagID.Add(Convert.ToString(dt_Tags.Rows[k]["工位号"]) + "_" + Convert.ToString(dt_Tags.Rows[k]["变量类型代码"]),
                    Convert.ToString(dt_Tags.Rows[k]["TagID"]));

                }
                catch (Exception)
                {
                }
                k += 1;
            }
        }

        /// <summary>
        /// Sends "MES|MachinePlan|OpName|MachineType&amp;PlanID", for example
        /// "MES|MachinePlan|OP10|M1&amp;P7". A send failure is absorbed by the catch.
        /// </summary>
        public void MachinePlan(string OpName, string MachineType, string PlanID)
        {
            try
            {
                //初始化传递计划单号
                string WordMessage = "MES|MachinePlan|" + OpName + "|" + MachineType + "&" + PlanID;
                asyncSendMessage(WordMessage);
            }
            catch
            {
            }
        }
        #region 设备综合效率计划单功能实现

        /// <summary>
        /// Keeps the callback and starts a Windows Forms timer that ticks every 60000 ms, once a
        /// minute. Such a timer raises Tick through a message loop, so this must be called from a
        /// thread that runs one.
        /// </summary>
        public void InitMachinePlan(MachinePlan_Invoke machinePlan_Invoke)
        {
            this.machinePlan_Invoke = machinePlan_Invoke;
            timer_Machine = new Timer();
            timer_Machine.Interval = 60000;
            timer_Machine.Tick += new EventHandler(timer_Machine_Tick);
            timer_Machine.Start();
        }

        private void timer_Machine_Tick(object sender, EventArgs e)
        {
            try
            {
            }
            catch
            {
            }
        }
        #endregion
        /// <summary>
        /// 读取变量
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="opName">工位名称</param>
        /// <param name="tagValue">返回的数据</param>
        private static void Read_TagValueByTagTypeName(string cmd, string opName, out string tagValue)
        {
            // Returns "-1" when the read fails. Callers that parse this get -1, not an exception;
            // the bool readers take only a positive value as true, so -1 reads as false.
            tagValue = "-1";
            try
            {
                // The reply is turned into text with ToString. A null reply throws there, and the
                // value stays "-1".
                tagValue = DtWebApi.ReadWritePLC.Read_TagValueByTagTypeName(cmd, opName).ToString();
            }
            catch (Exception)
            {
            }

        }
        public static void Read_TagValueByTagID(string TagID, out object tagValue)
        {
            // Defaults to the string "0", not "-1" as the by-name reader does, so a failed read by
            // TagID looks like a zero reading.
            tagValue = "0";
            try
            {
                tagValue = DtWebApi.ReadWritePLC.ReadPLC(TagID.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 读取变量
        /// </summary>
        /// <param name="tagTypeID">变量类型代码</param>
        /// <param name="opName">工位名称</param>
        /// <param name="tagValueStr">返回的数据</param>
        public static void Read_TagValueByTagTypeID(int tagTypeID, string opName, out string tagValueStr)
        {
            // Uses the same "-1" default as the by-name reader, and also stays "-1" when the reply
            // is null.
            tagValueStr = "-1";
            try
            {
                tagValueStr = DtWebApi.ReadWritePLC.ReadPLC(tagTypeID.ToString(), opName).ToString();
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// 读取变量
        /// </summary>
        /// <param name="tagTypeID">变量类型代码</param>
        /// <param name="opName">工位名称</param>
        /// <param name="tagValueStr">返回的数据</param>
        public static void Read_TagValueByTagTypeID(int tagTypeID, string opName, out object tagValueStr)
        {
            // This overload returns the raw reply object. On failure callers get the string "-1"
            // rather than a number.
            tagValueStr = "-1";
            try
            {
                tagValueStr = DtWebApi.ReadWritePLC.ReadPLC(tagTypeID.ToString(), opName);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 读取监控信号,根据TagID
        /// </summary>
        /// <param name="TagID"></param>
        /// <param name="tagValueOb"></param>
        public static void Read_TagID(string TagID, out object tagValueOb)
        {
            Read_TagValueByTagID(TagID, out tagValueOb);
        }
        /// <summary>
        /// 读取PLC信息
        /// </summary>
        /// <param name="cmd">检索的命令</param>
        /// <param name="opName">工位名称</param>
        /// <param name="tagValueStr">返回的数值</param>
        public static void Read_TagTypeName(string cmd, string opName, out string tagValueStr)
        {
            Read_TagValueByTagTypeName(cmd, opName, out tagValueStr);
        }

        public static void Read_TagTypeID(int tagTypeID, string opName, out string tagValueStr)
        {
            Read_TagValueByTagTypeID(tagTypeID, opName, out tagValueStr);
        }

        public static void Read_TagTypeID(int tagTypeID, string opName, out object tagValueStr)
        {
            Read_TagValueByTagTypeID(tagTypeID, opName, out tagValueStr);
        }

        /// <summary>
        /// 选配成功
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_MatchSuccess(string opName, out int tagValue)
        {
            // Reads the same "Match" tag as Read_Match. A failed read yields -1. A non-numeric
            // reply such as "True" makes Convert.ToInt32 throw to the caller, as in the other int
            // readers except Read_QualityMask.
            tagValue = 0;
            string Cmd = "Match";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_MatchingCompleted(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "MatchingCompleted";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        /// <summary>
        /// 检测值显示完成，升起按钮
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_MesReadOver(string opName, out bool tagValue)
        {
            // Only a positive value counts as set: "1" gives true, while "0" and the failure value
            // "-1" give false. The bool readers below follow the same rule, and text such as
            // "True" is not parsed and throws.
            tagValue = false;
            string Cmd = "MesReadOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        /// <summary>
        /// 启动开始
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_WorkStart(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "WorkStart";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        /// <summary>
        /// 机型代码
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_EngineTypeID(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "EngineTypeID";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }
        /// <summary>
        /// 机型号码
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_EngineID(string opName, out string tagValue)
        {
            // String readers pass the reply through unchanged, so a failed read gives the text
            // "-1" rather than an empty string.
            tagValue = "";
            string Cmd = "EngineID";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = tagValueStr;
        }

        public static void Read_EngineType(string opName, out string tagValue)
        {
            tagValue = "";
            string Cmd = "EngineType";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = tagValueStr;
        }
        /// <summary>
        /// PLC是否已经传递零件完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_PartGoOver(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PartGoOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PartPalletStatus(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "PartPalletStatus";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_MachineTime_TargetTime(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "TargetTime";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_MachineTime_ActualTime(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "ActualTime";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }
        /// <summary>
        /// 质量标识
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_QualityMask(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "QualityMask";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            // Normalises a boolean text reply so that "true" in any casing parses as 1 and "false" as 0.
            if (tagValueStr == "1" | tagValueStr.ToLower() == "true")
            {
                tagValueStr = "1";
            }
            else if (tagValueStr.ToLower() == "false")
            {
                tagValueStr = "0";
            }
            // Any other text, such as an empty reply, still reaches Convert.ToInt32 and throws to
            // the caller.
            tagValue = Convert.ToInt32(tagValueStr);
        }
        /// <summary>
        /// 传零件方向
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_PartMoveDirection(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PartMoveDirection";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        /// <summary>
        /// PLC是否是检查品
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_Mes_MustTest(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "IsMES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        /// <summary>
        /// PLC线体状态
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_OnLineState(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "OnLineState";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        /// <summary>
        /// PLC传递机型完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_EngineGetOver_PLC(string opName, out bool tagValue)
        {
            // Barcode, Material_Insert and InitializeSignalToWeb use this to tell whether the PLC
            // has handed over the engine type. A -1 from a failed read counts as not handed over.
            tagValue = false;
            string Cmd = "EngineTypeGetOverPLC";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        //CF质量读取是否完成

        public static void Read_QualityData_Read_CF(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "MesRead";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            // Uses Convert.ToInt64, so this reader accepts replies beyond the Int32 range.
            tagValue = Convert.ToInt64(tagValueStr) > 0;
        }
        /// <summary>
        /// Mes传递机型完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_EngineTypeGetOver_MES(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "EngineTypeGetOverMES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        /// <summary>
        /// 物料检查完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_MaterialVerifyOver(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "MaterialVerifyOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_PartLoad(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "PartLoad";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_PartLoad_OK(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "PartLoadOK";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        /// <summary>
        /// 二次确认正常线
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_ConfirmOkGo(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "ConfirmOkGo";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        /// <summary>
        /// 返修完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_FixOK(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "FixOK";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_NextPushButton(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "NextPushButton";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_FixAllow(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "FixAllow";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        /// <summary>
        /// 替换离子发生确认规则重新读
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_FixOver(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "FixOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }



        /// <summary>
        /// 维修信号上传到MES判断是否ok
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_RepairUpline_MES(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "RepairUplineMES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_Match(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "Match";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_EngineTypeID_MES(string opName, out int EngineTypeID)
        {
            EngineTypeID = 0;
            string Cmd = "EngineTypeID_MES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            EngineTypeID = Convert.ToInt32(tagValueStr);
        }

        public static void Read_EngineType_MES(string opName, out string EngineType)
        {
            EngineType = "";
            string Cmd = "EngineType_MES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            EngineType = tagValueStr;
        }

        public static void Read_EngineID_MES(string opName, out string EngineID)
        {
            EngineID = "";
            string Cmd = "EngineID_MES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            EngineID = tagValueStr;
        }

        /// <summary>
        /// 读取工位
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_OrderBy(string opName, out int tagValue)
        {
            // Reads the "ProcessCode" tag, the same tag Read_ProcessCode reads.
            tagValue = 0;
            string Cmd = "ProcessCode";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_ProcessCode(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "ProcessCode";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_BoltCode(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "BoltCode";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PalletCode(string opName, out int tagValue)
        {
            // Reads the same "PartPalletCode" tag that Write_PalletCode writes.
            tagValue = 0;
            string Cmd = "PartPalletCode";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void GetEngineTypeFromPLC(string opName, out int EngineTypeID, out string EngineType, out string EngineID, out int PartPallet_Code)
        {
            // These are four separate reads, so the values can come from different PLC cycles. On
            // a failed read the type code is -1, which the ≤0 check in EngineTypeGetOver_PLC_Work
            // stops, and the text values become "-1".
            Read_EngineTypeID(opName, out EngineTypeID);
            Read_EngineType(opName, out EngineType);
            Read_EngineID(opName, out EngineID);
            Read_PalletCode(opName, out PartPallet_Code);
        }
        /// <summary>
        /// 从数据库中获取机型代码
        /// </summary>
        /// <param name="opName">工位号</param>
        /// <param name="EngineTypeID">机型代码</param>
        /// <param name="EngineType">机型</param>
        /// <param name="EngineID">机型号码</param>
        /// <param name="PartPallet_Code">栈板代码</param>
        public static void GetEngineTypeFromDB(string opName, out int EngineTypeID, out string EngineType, out string EngineID, out int PartPallet_Code)
        {
            string lsOrderForm = "";
            string LsPartTuoPanID = "0";
            int laAnswer = 0;
            string strVal = "";
            EngineTypeID = 0;
            EngineType = "";
            EngineID = "";
            // Reads the record stored by OpName_MIS_MOBY_Insert. The pallet code goes through
            // Convert.ToInt32, which throws on empty or non-numeric text; IsNeedRepaire_OK instead
            // uses TryParse and falls back to 0.
            bizFacade.BaseDataSystemMES.OpName_MIS_Moby_Select(opName, out lsOrderForm, out EngineTypeID, out EngineType, out EngineID, out LsPartTuoPanID, out laAnswer, out strVal);
            PartPallet_Code = Convert.ToInt32(LsPartTuoPanID);
        }

        public static void Read_PartPalletCode_PLC_ToMES(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PartPalletCodePLCToMES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PartPalletCode_PLC(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PartPalletCodePLC";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PrintBarCode1_MES(string opName, out string tagValue)
        {
            tagValue = "";
            string Cmd = "PrintBarCode1MES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = tagValueStr;
        }

        public static void Read_PrintBarCode2_MES(string opName, out string tagValue)
        {
            tagValue = "";
            string Cmd = "PrintBarCode2MES";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = tagValueStr;
        }

        //MesPartPelletGoOver
        public static void Read_PartPalletGoOver(string opName, out int tagValue)
        {
            // WebSubmit's PartPalletGoOver command reads this and writes 1 back only when it reads
            // exactly 1.
            tagValue = 0;
            string Cmd = "PartPalletGoOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_IsAutoGetEngineID(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "IsAutoGetEngineID";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_Normal(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "Normal";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }
        public static void Read_UnNormal(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "UnNormal";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_FixAllow_2(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "FixAllow2";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_FixOK_2(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "FixOK2";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_FixOver_2(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "FixOver2";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_WriteShaft_2(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "WriteShaft2";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PartLoadFinish(string opName, out int tagValue)
        {
            // Reads the tag that Write_ResetDevice pulses.
            tagValue = 0;
            string Cmd = "PartLoadFinish";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PartLoadOver(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PartLoadOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PalletInfo(string opName, out int tagValue)
        {
            // EngineTypeGetOver_PLC_Work treats 2 as the NG-release case, and the IsNeedRepaire
            // web command writes 3 through Write_PalletInfo.
            tagValue = 0;
            string Cmd = "PalletInfo";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_RepairStatus_PLC(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "RepairStatusPLC";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_PalletMobyReadOver(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "PalletMobyReadOver";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_OnlineRepair(string opName, out int tagValue)
        {
            tagValue = 0;
            string Cmd = "OnlineRepair";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr);
        }

        public static void Read_OutLineRepair(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "OutLineRepair";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_UpdatePalletOK(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "UpdatePalletOK";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        public static void Read_PalletDown(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "PalletDown";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }

        //CheckMaterial
        public static void Read_CheckMaterial(string opName, out object tagValue)
        {
            // The bool[16] assigned first is then replaced by a boxed bool, true when the tag
            // reads positive.
            tagValue = new bool[16];
            string Cmd = "CheckMaterial";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;

        }
        /// <summary>
        /// 是否有工位在工作和工位接受完之前不是上料，如果该信号为真
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_BakOpNameIsWork(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "BakOpNameIsWork";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        /// <summary>
        /// 质量呼叫按钮是否被按下
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Read_QualityCall(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "QualityCall";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        public static void Read_MaterialCall(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "MaterialCall";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }
        public static void Read_FaultCall(string opName, out bool tagValue)
        {
            tagValue = false;
            string Cmd = "FaultCall";
            string tagValueStr;
            Read_TagValueByTagTypeName(Cmd, opName, out tagValueStr);
            tagValue = Convert.ToInt32(tagValueStr) > 0;
        }


        /// <summary>
        /// 向PLC写数据
        /// </summary>
        /// <param name="tagType">报文表示的内容</param>
        /// <param name="opName">工位</param>
        /// <param name="tagValue">value</param>
        public static void WritePLC(int tagType, string opName, object tagValue)
        {
            // Writes by tag type code rather than by command name. Write failures are absorbed in
            // Write_TagValueByTagTypeID.
            Write_TagTypeID(tagType, opName, tagValue);
        }





        /// <summary>
        /// Writes through the fixed type code "20" rather than the "MesReadOver" name. A call with
        /// a bool argument binds to the public bool overload further down, so Write_ClearMesMoby
        /// takes the by-name path.
        /// </summary>
        private static void Write_MesReadOver(string opName, object tagValue)
        {
            try
            {
                string LsAddress = "20";

                DtWebApi.ReadWritePLC.Write_TagValueByTagTypeID(LsAddress, opName, tagValue);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every named writer goes through here. A failed write is absorbed, so callers cannot tell
        /// whether the PLC accepted the value.
        /// </summary>
        private static void Write_TagValueByTagTypeName(string cmd, string opName, object tagValue)
        {
            try
            {
                DtWebApi.ReadWritePLC.Write_TagValueByTagTypeName(cmd, opName, tagValue);
            }
            catch (Exception)
            {
            }
        }

        public static void Write_TagValueByTagTypeID(int tagTypeID, string opName, object tagValue)
        {
            try
            {
                DtWebApi.ReadWritePLC.Write_TagValueByTagTypeID(tagTypeID.ToString(), opName, tagValue);
            }
            catch (Exception)
            {
            }
        }
        private static void Write_TagValueByTagID(string TagID, object tagValue)
        {
            try
            {
                DtWebApi.ReadWritePLC.Write_TagValueByTagID( TagID, tagValue);
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// 写数据通过变量类型
        /// </summary>
        /// <param name="tagTypeID"></param>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Write_TagTypeID(int tagTypeID, string opName, object tagValue)
        {
            Write_TagValueByTagTypeID(tagTypeID, opName, tagValue);
        }

        public static void Write_TagID(string TagID, object tagValue)
        {
            Write_TagValueByTagID(TagID, tagValue);
        }



        /// <summary>
        /// PC侧清除机型信号
        /// </summary>
        /// <param name="opName"></param>
        public static void Write_ClearMesMoby(string opName)
        {
            // Sets nine MES-side flags to false, one write each. A failed write is absorbed and
            // the remaining writes still run.
            Write_EngineTypeGetOver_MES(opName, false);
            Write_FixAllow(opName, false);
            Write_ConfirmOkGo(opName, false);
            Write_FalseGO(opName, false);
            Write_FixOver(opName, false);
            Write_MaterialVerifyOver(opName, false);
            Write_MesReadOver(opName, false);
            Write_MachineTime_ReadOver(opName, false);
            Write_MatchingCompleted(opName, false);
        }
        /// <summary>
        /// 维修通知代码字符串
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Write_RepairPathString(string opName, string tagValue)
        {
            string Cmd = "RepairPathString";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        /// <summary>
        /// PC读数据完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Write_MesReadOver(string opName, bool tagValue)
        {
            string Cmd = "MesReadOver";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }
        /// <summary>
        /// 测量值显示完成
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Write_MachineTime_ReadOver(string opName, bool tagValue)
        {
            string Cmd = "MachineTime_ReadOver";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }
        /// <summary>
        /// 在线状态
        /// </summary>
        /// <param name="opName"></param>
        /// <param name="tagValue"></param>
        public static void Write_OnLineState(string opName, int tagValue)
        {
            string Cmd = "OnLineState";
            // Convert.ToInt16 runs before the write helper's try, so a value outside -32768..32767
            // throws OverflowException to the caller. The same holds for every Int16 writer below:
            // 40000 throws, while 2 writes Int16 2.
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_PalletCode(string opName, int tagValue)
        {
            string Cmd = "PartPalletCode";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_EngineTypeGetOver_MES(string opName, bool tagValue)
        {
            string Cmd = "EngineTypeGetOverMES";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_MaterialVerifyOver(string opName, bool tagValue)
        {
            string Cmd = "MaterialVerifyOver";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }


        public static void Write_ConfirmOkGo(string opName, bool tagValue)
        {
            string Cmd = "ConfirmOkGo";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_FixAllow(string opName, bool tagValue)
        {
            string Cmd = "FixAllow";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_FixOver(string opName, bool tagValue)
        {
            string Cmd = "FixOver";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_RepairUpline_MES(string opName, bool tagValue)
        {
            string Cmd = "RepairUplineMES";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_MatchingCompleted(string opName, bool tagValue)
        {
            string Cmd = "MatchingCompleted";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_FalseGO(string opName, bool tagValue)
        {
            string Cmd = "FalseGo";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_Match(string opName, bool tagValue)
        {
            string Cmd = "Match";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }
        public static void Write_EngineTypeID_MES(string opName, int tagValue)
        {
            string Cmd = "EngineTypeID_MES";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }
        public static void Write_EngineID_MES(string opName, string tagValue)
        {
            string Cmd = "EngineID_MES";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }
        public static void Write_EngineType_MES(string opName, string tagValue)
        {
            string Cmd = "EngineType_MES";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }
        public static void Write_ProcessCode(string opName, int tagValue)
        {
            string Cmd = "ProcessCode";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }
        public static void Write_BoltCode(string opName, int tagValue)
        {
            string Cmd = "BoltCode";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_PartPalletGoOver(string opName, int tagValue)
        {
            string Cmd = "PartPalletGoOver";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_IsAutoGetEngineID(string opName, int tagValue)
        {
            string Cmd = "IsAutoGetEngineID";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_Normal(string opName, int tagValue)
        {
            string Cmd = "Normal";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_UnNormal(string opName, int tagValue)
        {
            string Cmd = "UnNormal";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_ResetDevice(string opName, bool tagValue)
        {
            // Drives the "PartLoadFinish" tag. WebSubmit and SetMoby pulse it true for one second
            // and then back to false.
            string Cmd = "PartLoadFinish";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        public static void Write_PalletInfo(string opName, int tagValue)
        {
            string Cmd = "PalletInfo";
            // The IsNeedRepaire web command writes 3 here before replaying the engine handover.
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_RepairStatusMES(string opName, int tagValue)
        {
            string Cmd = "RepairStatusMES";
            Write_TagValueByTagTypeName(Cmd, opName, Convert.ToInt16(tagValue));
        }

        public static void Write_UpdatePalletOK(string opName, bool tagValue)
        {
            string Cmd = "UpdatePalletOK";
            Write_TagValueByTagTypeName(Cmd, opName, tagValue);
        }

        #endregion
        /// <summary>
        /// 读取整个PLD信号总服务器
        /// </summary>
        /// <param name="opName">工位名称</param>
        /// <param name="valueList">返回的读取的数据</param>
        public static void ReadPLC_Sync_ValueList(string opName, out Hashtable valueList)
        {
            // Returns a new table keyed by TagID; ReadPLCData overwrites the null assignment.
            valueList = null;
            ReadPLCData(opName, out valueList);
        }
        private static void ReadPLCData(string opName, out Hashtable valueList)
        {
            valueList = new Hashtable();
            QualityDataType qualityData = new QualityDataType();
            // Loads the whole quality-item table on every call and keeps only this station's rows,
            // so the cost grows with the total number of tags, not the station's.
            DataTable dt = bizFacade.BaseDataSystemMES.BaseData_tagTable_QualityData_Item_B5A();
            object tagValue = "0";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The station match is exact, case-sensitive string equality.
                if (opName == dt.Rows[i]["工位号"].ToString())
                {
                    qualityData.tagID = dt.Rows[i]["TagID"].ToString();
                    qualityData.tagTypeID = Convert.ToInt32(dt.Rows[i]["TagTypeID"]);
                    qualityData.opName = opName;
                    // Good/bad and quality both start as Dimension.IsNone; this method only reads
                    // values and does not judge them.
                    qualityData.isGoodBad = (int)Dimension.IsNone;
                    qualityData.tagQuality = (int)Dimension.IsNone;
                    qualityData.tagValueType = Convert.ToInt32(dt.Rows[i]["变量类型代码"]);
                    qualityData.tagOrderBy = Convert.ToInt32(dt.Rows[i]["列位置"]);
                    qualityData.tagItemOrderBy = Convert.ToInt32(dt.Rows[i]["变量排序"]);
                    qualityData.tagProperty = Convert.ToInt32(dt.Rows[i]["变量特点"]);
                    // A failed read by TagID yields the string "0". That becomes the int 0 for PPM
                    // counters and stays the string "0" otherwise.
                    Read_TagID(qualityData.tagID, out tagValue);
                    // PPM over-count tags are stored as int; other tags keep the raw object the
                    // PLC returned.
                    if (qualityData.tagTypeID == (int)ReadTypeForTagTrace.PPMOverCount)
                    {
                        qualityData.tagValue = Convert.ToInt32(tagValue);
                    }
                    else
                    {
                        qualityData.tagValue = tagValue;
                    }
                    // Add throws when a TagID appears twice for the station, ending the read with
                    // the table partly filled.
                    valueList.Add(qualityData.tagID, qualityData);
                }

            }
        }

        /// <summary>
        /// 异步发送报文
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        public static string asyncSendMessage(string Message)
        {
           
            // One lock serialises all terminal messages, including the synchronous web-socket
            // call. Sends from concurrent handlers therefore never interleave, but each one waits
            // for the previous reply.
            lock (locker)
            {
                // The message needs at least three "|" fields; fewer throws
                // IndexOutOfRangeException out of this method. For example, "MES|FixAllow|OP10|1"
                // gives Cmd "FixAllow" and a topic of MqttTargetTopic plus "/OP10".
                string[] messageFields = Message.Split('|');
                string Cmd = messageFields[1];
                string opName = messageFields[2];
                string topic = MqttTargetTopic + "/" + opName;
                // The MQTT publish runs as a thread-pool task that is not awaited. Its outcome and
                // any exception are not observed here, and it may finish after this method
                // returns.
                Task.Run(() => MesWorkMqtt.Mqtt.Publish(topic, Message));

                // A non-empty reply is published again on the same topic as
                // "MES|<Cmd>_Resources|<opName>|<reply>", for example under
                // "MaterialList_Resources", and is also returned to the caller.
                string responseStr = MIS_BASE.misWebInterface.WebSocket_Function(Message);
                if (responseStr.Length > 0)
                {
                    Task.Run(() => MesWorkMqtt.Mqtt.Publish(topic, "MES|" + Cmd + "_Resources" + "|" + opName + "|" + responseStr));
                }
               
                    return responseStr;

            }
        }


        public static string asyncSendMessageDemo(string Message)
        {
            lock (locker)
            {
                string[] messageFields = Message.Split('|');
                string Cmd = messageFields[1];
                string opName = messageFields[2];
                string topic = MqttTargetTopic + "/" + opName;
                return "";
            }
        }


        /// <summary>
        /// Guards asyncSendMessage and asyncSendMessageDemo.
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// A single shared instance, used by asyncSendMessage only while holding locker.
        /// </summary>
        static MisWebInterface misWebInterface = new MisWebInterface();
    }

}
