/*
 * Sends station-side requests to the MES interfaces and returns the outcome through out
 * parameters, with code "0" meaning pass. Most public methods follow one path: they ask MisDataFun
 * whether the named interface is configured and enabled for the station, read its parameter rows
 * and the station's operation and resource, fill a request object, hand it to the matching ND_Api
 * method and log the result. Depending on the method, an unconfigured or disabled interface
 * returns "0" as an offline pass or "500" as a failure. No state is kept between calls, so every
 * call reads its configuration afresh. Label replies are turned into objects by
 * ParseLabelContents, and the status query maps its reply through a stored procedure.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using DataLinkMesWork1;
using MisDataFunDll;
using Newtonsoft.Json;

namespace MisDataSaveDate
{
    /// <summary>
    /// ND校验 对应 SFCS工艺流程链接
    ///  卡控1  用户接口1.1 用户密码核查 （每个工位都会存在）  userlogin_chk
    ///  卡控2  用户接口1.2 离开重登（根据工艺调整工时） userlogout  userlogin_chk
    ///  卡控3  工位接口2.2 进站前卡控 suspectSfcList  miCheckSFCStatusEx 
    ///  卡控4  组件接口2.1.3批次物料在线点校验 miCheckBOMInventory
    ///  卡控5   用户接口1.3 上传质检结果 dataCheck 
    ///  卡控6  组件接口2.3批次物料装配接口  miAssmebleAndCollectDataForSfc
    ///  卡控7  条码接口2.5通过完成（没有上传质量数据）  sfcComplete
    ///  卡控8  条码接口2.4质量数据上传（有质量数据）       dataCollectForSfcEx
    /// 
    /// </summary>
    public static class CallWebService
    {
        // 调用 服务器端 流水号接口
        public static void Call_miReleaseSfcWithActivity(String opName, out String sfc, out String code, out String message)
        {
            // sfc is an out parameter, so it gets a value before any early return. The
            // unconfigured path returns it empty, the disabled path overwrites it with the locally
            // generated serial, and the online path overwrites it with the serial the server sends
            // back.
            sfc = "";
            String Api_string = "miReleaseSfcWithActivity";
            String api_enable;
            DataTable api_info;
            // The configuration lookup is keyed by interface name and station, and it gets an
            // empty serial because no product serial exists yet. api_info holds the configuration
            // rows, and its row count decides the configured case; api_enable is compared with "0"
            // for the disabled case.
            MisDataFun.GetApiEnable(Api_string, opName, "", out api_enable, out api_info);
            // A missing configuration returns 500 so the caller can tell it apart from the
            // disabled case.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 申请条码
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置申请条码接口，将采用离线！");
                code = "500";
                message = "该工位未配置申请条码接口 却意外调用";
                return;
            }
            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "申请条码接口被禁用，将采用本地方式生成模组码/PACK码!");
                int isCheckOk;
                string checkMessage;
                // With the interface disabled, the serial comes from the local plan lookup
                // GetEngineType_EngineID instead of the server, which matches the warning just
                // logged.
                MisDataFun.GetEngineType_EngineID(opName, out sfc, out isCheckOk, out checkMessage);
                // The third value is the plan lookup's isCheckOk (1 = serial issued, 2 = none):
                // 1 is passed on as code 0.
                code = isCheckOk == 1 ? "0" : isCheckOk.ToString();
                message = checkMessage;
                return;
            }
            // 读取接口参数
            DataTable Api_Params;
            // GetApiParams returns the parameter rows for this interface and station. If it sets a
            // code other than "0", that code and its message go straight back to the caller after
            // logging, and no request is built.
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            // Operation and resource come from the station's own configuration, not from the
            // parameter rows. Whenever a row named operation or resource exists, the switch below
            // uses these values and ignores that row's default.
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 生成 miReleaseSfcWithActivity接口对象
            MiReleaseSfcWithActivityParams api_obj = new MiReleaseSfcWithActivityParams();
            // Each parameter row is matched on its name column. Names the switch does not list are
            // skipped, and a field with no matching row keeps the request object's initial value.
            // If a name appears twice, the later row overwrites the earlier one.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        // A DBNull cell turns into an empty string through DBNull.ToString, so the
                        // ?? fallback only takes effect for a null reference.
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "sfcQty":
                        api_obj.sfcQty = defaultValue?.ToString() ?? "";
                        break;
                    case "activity":
                        api_obj.activity = defaultValue?.ToString() ?? "";
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "modeProcessSFC":
                        // This Enum.TryParse overload is case-sensitive and also accepts numeric
                        // strings. A blank, null or unrecognised default falls back to MODE_NONE,
                        // so the call goes on instead of failing.
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeProcessSfc modeProcessSfc))
                        {
                            api_obj.modeProcessSFC = modeProcessSfc;
                        }
                        else
                        {
                            api_obj.modeProcessSFC = ModeProcessSfc.MODE_NONE; // 默认值兜底
                        }
                        break;
                }

            }
            
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用模组码/PACK码生成接口");
            // The serial and result code from the server replace the out values. A caller should
            // check code before using sfc, because only code "0" marks the serial as issued.
            ND_Api.miReleaseSfcWithActivity(Api_string, opName, api_obj, out sfc, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用模组码/PACK码生成接口成功！");
            }
            else
            {
                // The server's own message is appended to the log text and also returned in
                // message.
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用模组码/PACK码生成接口失败！原因：" + message);
            }
        }

        // 工位接口2.2 进站前卡控 suspectSfcList 问题件管理  卡控3
        public static void Call_sfcStart(String opName, String sfc, out String code, out String message)
        {
            // Unlike the serial request, an unconfigured station here counts as an offline pass
            // with code "0", so the product moves on without any server call.
            String Api_string = "sfcStart";

            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该工位未配置进站接口，将采用离线模式！");
                code = "0";
                message = "";
                return;
            }

            // 查询该产品是否已经进站
            String status;
            String time;
            // A status of "0" from GetApiStatus_EngineID is treated as the product having already
            // entered, and the log shows the time it entered. The call then returns a pass without
            // contacting the server again. This check runs before the enable switch, so a repeated
            // entry is reported as such even when the interface is disabled.
            MisDataFun.GetApiStatus_EngineID(Api_string, opName, sfc, out status, out time);
            if (status == "0")
            {
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该产品已经进站，进站时间：" + time);
                code = "0";
                message = "";
                return;
            }
            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "进站接口被禁用，将采用离线模式进站!");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            // A failed parameter lookup returns its own code and message and skips the server call
            // entirely.
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 生成 进站接口对象
            SfcStart api_obj = new SfcStart();
            // Only site, resource, operation, operationRevision and user are filled from the rows.
            // Any other row name is ignored by this request.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];// 默认值 对应于 服务器 xml配置文件中的值
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                }
            }
            // The serial is set after the row loop, so no parameter row can override it. The
            // single serial goes into sfcArray as a plain string, not as a list.
            api_obj.sfcArray = sfc;

            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用进站接口");
            // ND_Api sets code and message. Only code "0" counts as a successful entry; any other
            // value is logged with the server's message and returned unchanged to the caller.
            ND_Api.sfcStart(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用进站接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用进站接口失败！原因：" + message);
            }
        }

        // 工位接口2.2 进站前卡控 suspectSfcList 问题件管理  卡控3
        public static void Call_miFindCustomAndSfcData(String opName, String sfc, out String code, out String message)
        {
            // This interface covers the same entry step as Call_sfcStart but has its own interface
            // name and configuration rows, so each station can enable the two separately.
            String Api_string = "miFindCustomAndSfcData";

            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该工位未配置进站接口，将采用离线模式！");
                // Both offline paths log an entry success line as well as the warning. The station
                // log therefore shows the product as entered even though no server call was made.
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "进站成功");
                code = "0";
                message = "";
                return;
            }

            // 查询该产品是否已经进站
            String status;
            String time;
            // This is the same already-entered check as in Call_sfcStart. A status of "0" skips
            // the server call and returns a pass, and this warning records only the entry time,
            // not the serial.
            MisDataFun.GetApiStatus_EngineID(Api_string, opName, sfc, out status, out time);
            if (status == "0")
            {
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该产品已经进站 且未出站 跳过重新进站，进站时间：" + time);
                code = "0";
                message = "";
                return;
            }
            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "进站接口被禁用，将采用离线模式进站 !");
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + " 离线模式进站成功");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 进站接口对象
            MiFindCustomAndSfcData api_obj = new MiFindCustomAndSfcData();
            // Besides the common fields, this request takes masterDataArray, activity and the
            // processing mode from the row defaults. The row named modeProcessSFC is stored in the
            // field modeProcessSfc.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "masterDataArray":
                        api_obj.masterDataArray = defaultValue?.ToString() ?? "";
                        break;
                    case "activity":
                        api_obj.activity = defaultValue?.ToString() ?? "";
                        break;
                    case "modeProcessSFC":
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeProcessSfc modeProcessSfc))
                        {
                            api_obj.modeProcessSfc = modeProcessSfc;
                        }
                        else
                        {
                            api_obj.modeProcessSfc = ModeProcessSfc.MODE_NONE; // 默认值兜底
                        }
                        break;
                }
            }
            // The serial is assigned after the loop, so the caller's value always reaches the
            // request.
            api_obj.sfc = sfc;


            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用进站接口");
            // The server's code and message are returned unchanged, and the logs below add the
            // serial to the text.
            ND_Api.miFindCustomAndSfcData(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用进站接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用进站接口失败！原因：" + message);
            }
        }

        // 工位接口2.2 进站前卡控 suspectSfcList 问题件管理  卡控3
        public static void Call_miCheckSFCStatusEx(String opName, String sfc, out String code, out String message)
        {
            // A missing configuration here returns "500". A caller that runs this check at an
            // unconfigured station therefore gets a failure instead of an offline pass.
            String Api_string = "miCheckSFCStatusEx";

            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置进站接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置进站接口 却意外调用";
                return;
            }

            // 不查询 不论结果如何 都要执行卡控 以防MES服务中途修改卡控方式生效
            if (api_enable == "0")
            {// 接口不用 禁用
                // A disabled interface still passes with code "0"; only the unconfigured case
                // fails.
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "进站接口被禁用，将采用离线模式进站!");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 进站接口对象
            MiCheckSFCStatusEx api_obj = new MiCheckSFCStatusEx();
            // This request takes only site, operation and operationRevision from the rows. A
            // resource or user row is ignored because the switch has no case for it.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                }
            }
            // The serial is set last, after the defaults, so the configuration cannot replace it.
            api_obj.sfc = sfc;


            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用进站接口");
            // The server decides whether the serial may go on. Its code and message are returned
            // as they are and logged without the serial in the text.
            ND_Api.miCheckSFCStatusEx(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用进站接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用进站接口失败！原因：" + message);
            }
        }


        // 组件接口2.3批次物料装配接口  miAssmebleAndCollectDataForSfc  卡控6
        public static void Call_miAssmebleAndCollectDataForSfc(String opName, String sfc, String barcode, String inventory, out String code, out String message)
        {
            // When only an inventory value is given, it is treated as the barcode. For example,
            // barcode "" with inventory "X" becomes barcode "X" with inventory "", and X is later
            // sent as a plain inventory entry. When both are empty nothing moves, and an entry
            // with an empty inventory is sent.
            if (barcode == "" && inventory != "")
            {
                barcode = inventory;
                inventory = "";
            }

            String Api_string = "miAssmebleAndCollectDataForSfc";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // An unconfigured interface and a disabled one both return "0". Assembly is then
            // accepted offline, and no material record reaches the server.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该工位未配置物料装配接口 却意外调用，将采用离线模式！");
                code = "0";
                message = "";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "物料装配接口被禁用，将采用离线模式进行校验!");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 进站接口对象
            MiAssmebleAndCollectDataForSfc api_obj = new MiAssmebleAndCollectDataForSfc();
            // Besides the common fields, the rows supply activityId, partialAssembly and the
            // processing mode. The processing mode is matched on the row name modeProcessSFC and
            // falls back to MODE_NONE.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "activityId":
                        api_obj.activityId = defaultValue?.ToString() ?? "";
                        break;
                    case "modeProcessSFC":
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeProcessSfc modeProcessSfc))
                        {
                            api_obj.modeProcessSFC = modeProcessSfc;
                        }
                        else
                        {
                            api_obj.modeProcessSFC = ModeProcessSfc.MODE_NONE; // 默认值兜底
                        }
                        break;
                    case "partialAssembly":
                        api_obj.partialAssembly = defaultValue?.ToString() ?? "";
                        break;
                }
            }

            api_obj.sfc = sfc;
            // Each call sends exactly one inventory item, always with quantity "1".
            List<InventoryItem> inventorylist = new List<InventoryItem>();

            // With no separate inventory id, the barcode itself is the assembled item and carries
            // no assembly data fields.
            if (inventory == "")
            {
                inventorylist.Add(
                    new InventoryItem
                    {
                        inventory = barcode,
                        qty = "1"
                    });
            }
            else
            {
                AssemblyDataField assemblyData1 = new AssemblyDataField
                {
                    attribute = "ATLID",
                    value = inventory
                };
                AssemblyDataField assemblyData2 = new AssemblyDataField
                {
                    attribute = "EXTERNAL_SERIAL",
                    value = barcode
                };
                List<AssemblyDataField> assemblyDataList = new List<AssemblyDataField>();
                assemblyDataList.Add(assemblyData1);
                assemblyDataList.Add(assemblyData2);
                inventorylist.Add(
                    new InventoryItem
                    {
                        inventory = inventory,
                        qty = "1",
                        assemblyDataFields = assemblyDataList
                    }
                    );
            }

            api_obj.inventoryArray = inventorylist;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用物料装配接口");
            // ND_Api sets code and message from the assembly request. Any code other than "0" is
            // logged with the serial and returned unchanged.
            ND_Api.miAssmebleAndCollectDataForSfc(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用物料装配接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用物料装配接口失败！原因：" + message);
            }
        }

        // 组件接口2.1.3批次物料在线点校验 miCheckBOMInventory  卡控4
        public static void Call_miCheckBOMInventory(String opName, String sfc, String inventory, String component, out String code, out String message)
        {
            String Api_string = "miCheckBOMInventory";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // An unconfigured station gets "500" here, while a disabled interface returns "0"
            // below. Callers can only tell the two apart by the code.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该工位未配置批次物料校验接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置批次物料校验接口 却意外调用";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "批次物料校验接口被禁用!");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 批次物料在线点校验接口对象
            MiCheckBOMInventory api_obj = new MiCheckBOMInventory();
            // modeCheckOperation is copied as a plain string, unlike the processing-mode fields
            // elsewhere, which are parsed into an enum with a fallback.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "activity":
                        api_obj.activity = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "modeCheckOperation":
                        api_obj.modeCheckOperation = defaultValue?.ToString() ?? "";
                        break;
                }
            }

            // The serial, inventory and component are set after the row loop. Inventory and
            // component have no parameter rows, so they come only from the arguments.
            api_obj.sfc = sfc;
            api_obj.inventory = inventory;
            api_obj.component = component;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用批次物料校验接口");
            // The server's verdict on whether this inventory fits the component for this serial
            // comes back as code and message, unchanged.
            ND_Api.miCheckBOMInventory(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用批次物料校验接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用批次物料校验接口失败！原因：" + message);
            }
        }

       

        // 条码接口2.4质量数据上传（有质量数据）dataCollectForSfcEx  卡控8
        public static void Call_dataCollectForSfcEx(String opName, String sfc, DataTable dt_quality, int qualityMask, out String code, out String message)
        {
            String Api_string = "dataCollectForSfcEx";
            
            // An empty quality table fails with code "99999" before any configuration lookup, so
            // even a station without this interface rejects it. This message is returned to the
            // caller without being logged here.
            if (dt_quality.Rows.Count == 0)
            {
                code = "99999";
                message = sfc + "出站失败，PLCS未查询到质量数据组！";
                return;
            }

            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // Once quality rows exist, an unconfigured or disabled interface passes with "0" and
            // nothing is uploaded.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 出站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "该工位未配置出站接口，将采用离线模式！");
                code = "0";
                message = "";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "出站接口被禁用!");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 条码接口2.4质量数据上传（有质量数据）dataCollectForSfcEx 对象
            DataCollectForSfcEx api_obj = new DataCollectForSfcEx();
            // Here the row that sets the processing mode must be named modeProcessSfc. The
            // release, entry and assembly methods match modeProcessSFC instead, so configuration
            // rows have to use the spelling of the method that reads them.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroup":
                        api_obj.dcGroup = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroupRevision":
                        api_obj.dcGroupRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "activityId":
                        api_obj.activityId = defaultValue?.ToString() ?? "";
                        break;
                    case "modeProcessSfc":
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeProcessSfc modeProcessSfc))
                        {
                            api_obj.modeProcessSfc = modeProcessSfc;
                        }
                        else
                        {
                            api_obj.modeProcessSfc = ModeProcessSfc.MODE_NONE; // 默认值兜底
                        }
                        break;
                }
            }

            api_obj.sfc = sfc;
            // Station OP540 overrides the processing mode and the data-collection group after the
            // row loop, so these values beat the configuration. More than five quality rows select
            // "*C" and five or fewer select "*A": six rows give "*C", five rows give "*A".
            if (opName == "OP540")
            {
                api_obj.modeProcessSfc = ModeProcessSfc.MODE_NONE; // 跑句强制不执行卡控，由PLCS手动保证
                if (dt_quality.Rows.Count > 5)
                    api_obj.dcGroup = "*C";
                else
                    api_obj.dcGroup = "*A";
            }
            // 质量点
            List<ParametricData> parametricDataList = new List<ParametricData>();
            // Each quality row becomes one parametric entry, in table order. The table must have
            // name, value and dataType columns, and every cell is sent in its string form.
            for (int i = 0; i < dt_quality.Rows.Count; i++)
            {
                parametricDataList.Add(new ParametricData()
                {
                    name = dt_quality.Rows[i]["name"].ToString(),
                    value = dt_quality.Rows[i]["value"].ToString(),
                    dataType = dt_quality.Rows[i]["dataType"].ToString()
                });
            }
            api_obj.parametricDataArray = parametricDataList;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用出站接口");
            // ND_Api sets code and message for the upload. The three branches below only change
            // the log text, not the returned code.
            ND_Api.dataCollectForSfcEx(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用出站接口成功！");
            }
            else if (code == "13921")
            {
                // Code 13921 is logged separately, as an upload that reached the server but whose
                // quality verdict failed. The code is still returned unchanged, so callers see a
                // non-zero result and must handle it as a failure.
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用出站接口成功 接口"
                    + "质量判定不合格！ " + message);
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用出站接口失败！原因：" + message);
            }
        }
        // 条码接口2.7测试出站
        public static void Call_dataCollectForMoudleTest(String opName, String sfc, DataTable dt_quality, int qualityMask, out String code, out String message)
        {
            // Unlike Call_dataCollectForSfcEx, this method has no guard for an empty table. An
            // empty dt_quality sends an empty parametric list.
            String Api_string = "dataCollectForMoudleTest";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // An unconfigured station returns "500", which differs from the "0" offline pass used
            // by Call_dataCollectForSfcEx.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 出站接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置出站接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置出站接口 却意外调用";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "出站接口被禁用!");
                code = "0";
                message = "";
                return;
            }

            // 查询该产品是否已经出站 ——到了这一步，肯定是已经进站且未出站的产品
            String status;
            String time;
            // The already-exited check comes after the enable switch, so a disabled interface
            // passes without looking at status. A status of "0" is treated as already exited and
            // returns a pass without uploading again.
            MisDataFun.GetApiStatus_EngineID(Api_string, opName, sfc, out status, out time);
            if (status == "0")
            {
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该产品已经出站，出站时间：" + time);
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 条码接口2.7测试出站 dataCollectForMoudleTest 对象
            DataCollectForMoudleTest api_obj = new DataCollectForMoudleTest();
            // The mapping matches Call_dataCollectForSfcEx, including the row name modeProcessSfc.
            // This method has no station-specific overrides.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroup":
                        api_obj.dcGroup = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroupRevision":
                        api_obj.dcGroupRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "activityId":
                        api_obj.activityId = defaultValue?.ToString() ?? "";
                        break;
                    case "modeProcessSfc":
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeProcessSfc modeProcessSfc))
                        {
                            api_obj.modeProcessSfc = modeProcessSfc;
                        }
                        else
                        {
                            api_obj.modeProcessSfc = ModeProcessSfc.MODE_NONE; // 默认值兜底
                        }
                        break;
                }
            }

            api_obj.sfc = sfc;

            // 质量点
            List<ParametricData> parametricDataList = new List<ParametricData>();
            // Each quality row goes over in table order with its name, value and dataType columns.
            for (int i = 0; i < dt_quality.Rows.Count; i++)
            {
                parametricDataList.Add(new ParametricData()
                {
                    name = dt_quality.Rows[i]["name"].ToString(),
                    value = dt_quality.Rows[i]["value"].ToString(),
                    dataType = dt_quality.Rows[i]["dataType"].ToString()
                });
            }
            api_obj.parametricDataArray = parametricDataList;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用出站接口");
            // This method has no special case for 13921. Any code other than "0" is logged as a
            // plain failure and returned.
            ND_Api.dataCollectForMoudleTest(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用出站接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用出站接口失败！原因：" + message);
            }
        }

        // 条码接口2.5通过完成（没有上传质量数据）sfcComplete  卡控7
        public static void Call_sfcComplete(String opName, String sfc, int qualityMask, out String code, out String message)
        {
            String Api_string = "sfcComplete";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // An unconfigured station is logged at ERROR level yet still returns "0", so the
            // product exits without a server call.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 进站接口 OP540 不要求查完成
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "该工位未配置 无质量数据 出站接口，却意外调用！");
                code = "0";
                message = "";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", sfc + "出站接口被禁用! 采用离线模式");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 无质量数据出站类 接口对象
            SfcComplete api_obj = new SfcComplete();
            // Only site, operation, operationRevision, resource and user are read. This request
            // has no activity or processing-mode field.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                }
            }
            // The serial is passed as a single string in sfcArray, the same as in Call_sfcStart.
            api_obj.sfcArray = sfc;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用出站接口");
            // The server's completion result comes back unchanged in code and message.
            ND_Api.sfcComplete(Api_string, opName, api_obj, out code, out message);


            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", sfc + "调用出站接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", sfc + "调用出站接口失败！原因：" + message);
            }
        }

        // 条码接口2.1.4电芯校验miCheckInventoryAttributes 使用与所有需要校验电芯的工位 
        public static void Call_miCheckInventoryAttributes(String opName, String inventory, out String code, out String message)
        {
            String Api_string = "miCheckInventoryAttributes";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            // No serial is involved, so the configuration lookup gets an empty serial. The cell id
            // appears only in the request and in the log text.
            MisDataFun.GetApiEnable(Api_string, opName, "", out api_enable, out api_info);
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 电芯校验接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置电芯校验接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置电芯校验接口 却意外调用";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                // A disabled interface returns "0", which the log describes as treating every cell
                // as passing.
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "电芯校验接口被禁用，将默认全部合格！");
                code = "0";
                message = "";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 即时库存(物料属性)状态与操作工序校验接口对象
            MiCheckInventoryAttributes api_obj = new MiCheckInventoryAttributes();
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    // The request's sfc comes from the configured default, not from a caller
                    // argument.
                    case "sfc":
                        api_obj.sfc = defaultValue?.ToString() ?? "";
                        break;
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                    case "activityId":
                        api_obj.activityId = defaultValue?.ToString() ?? "";
                        break;
                    case "modeCheckInventory":
                        // A default that fails to parse falls back to MODE_MARK_ONLY here, whereas
                        // the processing-mode fields in the other methods fall back to MODE_NONE.
                        if (Enum.TryParse(defaultValue?.ToString(), out ModeCheckInventory modeCheckInventory))
                        {
                            api_obj.modeCheckInventory = modeCheckInventory;
                        }
                        else
                        {
                            api_obj.modeCheckInventory = ModeCheckInventory.MODE_MARK_ONLY; // 默认值兜底
                        }
                        break;
                }
            }

            // The interface takes a list, but this method always sends exactly one cell id.
            List<string> inventorylist = new List<string>();
            inventorylist.Add(inventory);
            api_obj.inventoryArray = inventorylist;
            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", inventory + "调用电芯校验接口");
            // The server's verdict for this single cell comes back in code and message, and the
            // logs below prefix the cell id.
            ND_Api.miCheckInventoryAttributes(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", inventory + "调用电芯校验成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", inventory + "调用电芯校验失败！原因：" + message);
            }
        }

        // 传入数组 多颗电芯一次性校验 看过mes代码 长度上限为256  【尝试解决循环多次调用 耗时过长问题】
        public static void Call_cellCustomDCCheck(String opName, String[] inventoryArray, DataTable dt_quality, out String code, out String message, out Dictionary<string, string> checkResult)
        {
            // This method shares its interface name, and so its enable switch and parameter rows,
            // with Call_cellCustomOneDCCheck. Turning one off turns both off.
            String Api_string = "cellCustomDCCheck";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, "", out api_enable, out api_info);
            // checkResult is filled before any early return, with one "0" entry per cell id.
            // inventoryArray must not be null. A repeated id collapses into one dictionary key
            // through the indexer instead of throwing.
            checkResult = new Dictionary<string, string>();
            foreach (string inventory in inventoryArray)
            {
                checkResult[inventory] = "0";
            }
            // An unconfigured station returns "500" with every result still "0".
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 电芯K值计算接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置电芯K值计算接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置K值计算接口 却意外调用";
                return;
            }
            if (api_enable == "0")
            {// 接口不用 禁用 默认全部合格
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "电芯K值计算接口被禁用，将默认全部为0！");
                code = "0";
                message = "";
                // A disabled interface keeps every result at "0", the same as the log text says,
                // while code "0" reports the call itself as passed.
                foreach (string inventory in inventoryArray)
                {
                    checkResult[inventory] = "0";
                }

                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 电芯K值计算接口对 象【兼容 同时多颗电芯校验】
            CellCustomDCCheck api_obj = new CellCustomDCCheck();
            // This request reads dcSequence, site, operation, Multispec, resource and user. It has
            // no operationRevision field.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "dcSequence":
                        api_obj.dcSequence = defaultValue?.ToString() ?? "";
                        break;
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "Multispec":
                        api_obj.Multispec = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                }
            }


            // 构造 inventory 结构
            List<Inventory> inventoryList = new List<Inventory>();
            // For each cell id, the whole quality table is scanned and only rows whose EngineID
            // equals that id are attached. An id with no rows is still sent with an empty list.
            // Example: ids A and B with rows (A,x,1), (B,y,2) and (A,z,3) give A:[x=1, z=3] and
            // B:[y=2].
            foreach (string inventory in inventoryArray)
            {
                List<InventoryData> valuelist = new List<InventoryData>();
                for (int i = 0; i < dt_quality.Rows.Count; i++)
                {
                    string strEngineID = dt_quality.Rows[i]["EngineID"].ToString();
                    string strName = dt_quality.Rows[i]["name"].ToString();
                    string strValue = dt_quality.Rows[i]["value"].ToString();
                    if (strEngineID == inventory)
                    {
                        valuelist.Add(new InventoryData()
                        {
                            name = strName,
                            value = strValue
                        });
                    }
                }

                // Marking is always sent empty. A repeated id in inventoryArray produces two
                // entries here, even though checkResult holds it only once.
                inventoryList.Add(new Inventory
                {
                    inventoryId = inventory,
                    marking = "",
                    inventoryDatalist = valuelist
                });
            }

            api_obj.inventoryList = inventoryList;

            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用电芯接口");
            // ND_Api sets a single code and message for the whole batch.
            ND_Api.cellCustomDCCheck(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用电芯接口成功！");
                // The verdict covers the whole batch: code "0" marks every id "1", and any other
                // code leaves every id at "0". No result for a single cell is read from the reply.
                foreach (string inventory in inventoryArray)
                {
                    checkResult[inventory] = "1";
                }
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用电芯接口失败！原因：" + message);
            }
        }

        // 单颗电芯K值计算校验
        public static void Call_cellCustomOneDCCheck(String opName, String inventoryId, DataTable dt_quality, out String code, out String message, out string checkResult)
        {
            String Api_string = "cellCustomDCCheck";
            // The out result starts at "0", so every early return reports the cell as not passed.
            checkResult = "0";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, "", out api_enable, out api_info);
            // This method uses the same configuration key as the batch version, so the same rows
            // decide both its unconfigured and disabled paths.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 电芯K值计算接口
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置电芯K值计算接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置电芯K值计算接口 却意外调用";
                return;
            }
            if (api_enable == "0")
            {// 接口不用 禁用 默认全部合格
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "电芯K值计算接口被禁用，将默认为0！");
                code = "0";
                message = "";
                checkResult = "0";
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 电芯K值计算接口对象【兼容 同时多颗电芯校验】
            CellCustomDCCheck api_obj = new CellCustomDCCheck();
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "dcSequence":
                        api_obj.dcSequence = defaultValue?.ToString() ?? "";
                        break;
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "Multispec":
                        api_obj.Multispec = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;
                }
            }


            // 构造 inventory 结构
            // 构造质量数据
            List<InventoryData> valuelist = new List<InventoryData>();
            // Every row of dt_quality is attached to this one cell, with no EngineID filter, so
            // the caller must pass only that cell's rows. Only the name and value columns are
            // read.
            for (int i = 0; i < dt_quality.Rows.Count; i++)
            {
                string strName = dt_quality.Rows[i]["name"].ToString();
                string strValue = dt_quality.Rows[i]["value"].ToString();
                valuelist.Add(new InventoryData()
                {
                    name = strName,
                    value = strValue
                });
            }


            // A single-item list is built, because the request type is the one the batch version
            // also fills.
            List<Inventory> inventoryList = new List<Inventory>()
            {
                new Inventory
                {
                    inventoryId = inventoryId,// 传入的电芯ID
                    marking = "",
                    inventoryDatalist = valuelist
                }
            };

            api_obj.inventoryList = inventoryList;

            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用电芯接口，电芯ID：" + inventoryId);
            // The code from the server decides checkResult below: "1" only for code "0", and "0"
            // for anything else.
            ND_Api.cellCustomDCCheck(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录

            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用电芯接口成功！电芯ID：" + inventoryId);
                checkResult = "1";
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用电芯接口失败！电芯ID：" + inventoryId + "，原因：" + message);
                checkResult = "0";
            }
        }

        // 首件接口 2.3.4打印配置接口   卡控8
        public static void Call_getAllLabelContents(String opName, String sfc, out String code, out String message,out LabelContent labelContent)
        {
            // labelContent is created up front, so every return path, failures included, gives
            // back an object. On failure it stays empty.
            labelContent = new LabelContent();

            String Api_string = "getAllLabelContents";
            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, sfc, out api_enable, out api_info);
            // An unconfigured station returns "500" with the empty label.
            if (api_info.Rows.Count == 0)
            {// 该工位不要求 打印配置
                MisDataFun.LogRecording_OP(opName, "WARNING", "MOM", "该工位未配置打印配置接口，将采用离线模式！");
                code = "500";
                message = "该工位未配置打印配置接口 却意外调用";
                return;
            }

            if (api_enable == "0")
            {// 接口不用 禁用
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "打印配置接口被禁用!");
                code = "0";
                message = "";
                // With the interface disabled, a fixed local label is built. TEXT1 to TEXT3 take
                // one set of values by default, and station OP250 swaps in another set.
                labelContent.Sfc = sfc;
                LabelField labelField1 = new LabelField { Field = "TEXT1", Value = "1P4S", Formula = "#ITEM" };
                LabelField labelField2 = new LabelField { Field = "TEXT2", Value = "LFP", Formula = "#ITEM" };
                LabelField labelField3 = new LabelField { Field = "TEXT3", Value = "P000103005", Formula = "#ITEM" };
                if (opName == "OP250")
                {
                    labelField1 = new LabelField { Field = "TEXT1", Value = "PDC2.0", Formula = "#ITEM" };
                    labelField2 = new LabelField { Field = "TEXT2", Value = "PACK", Formula = "#ITEM" };
                    labelField3 = new LabelField { Field = "TEXT3", Value = "P000107123", Formula = "#ITEM" };
                }
                // Station OP490-3 also gets TEXT9, TEXT14 and TEXT16 set to "999". These are added
                // before TEXT1 to TEXT3, so its field order is 9, 14, 16, 1, 2, 3.
                if (opName == "OP490-3")
                {
                    labelContent.LabelFields.Add(new LabelField { Field = "TEXT9", Value = "999", Formula = "#ITEM" });
                    labelContent.LabelFields.Add(new LabelField { Field = "TEXT14", Value = "999", Formula = "#ITEM" });
                    labelContent.LabelFields.Add(new LabelField { Field = "TEXT16", Value = "999", Formula = "#ITEM" });
                }

                labelContent.LabelFields.Add(labelField1);
                labelContent.LabelFields.Add(labelField2);
                labelContent.LabelFields.Add(labelField3);
                return;
            }

            // 读取接口参数
            DataTable Api_Params;
            // Only the parameter rows are read. This request carries no operation or resource, so
            // GetApiParams_operation is not called.
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 打印配置接口对象
            GetAllLabelContents api_obj = new GetAllLabelContents();
            // The rows may supply site, item, languageCode, Y and activity, and the serial is
            // assigned after the loop.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "item":
                        api_obj.item = defaultValue?.ToString() ?? "";
                        break;
                    case "languageCode":
                        api_obj.languageCode = defaultValue?.ToString() ?? "";
                        break;
                    case "Y":
                        api_obj.Y = defaultValue?.ToString() ?? "";
                        break;
                    case "activity":
                        api_obj.activity = defaultValue?.ToString() ?? "";
                        break;
                }
            }

            // 调用接口函数
            api_obj.sfcList = sfc;

            // 2025-02-14 二包PACK产线打印标签时，加一个单PACK参数 查看SECD是多包还是单包 Y = 2 多包 Y = 1 单包。
            if (opName == "OP490-3")
                api_obj.Y = "2";

            // For OP490-3, Y is forced to "2" just above, after the row loop, so it overrides
            // whatever the parameter row holds.
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用打印配置接口");
            // This call also returns the raw response text, which is parsed only when code is "0".
            ND_Api.getAllLabelContents(Api_string, opName, api_obj, out string strResponse, out code, out message);
            // 接口结果处理 日志记录

            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用打印配置接口成功！");
                // ParseLabelContents can throw on malformed or unexpected XML, and nothing here
                // catches it, so the exception reaches the caller. Only the first responseList
                // entry is used; when there is none, labelContent stays the empty object created
                // at the top.
                List<LabelContent> labelContents = ParseLabelContents(strResponse);
                if (labelContents.Count > 0)
                {
                    labelContent = labelContents[0];
                }
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用打印配置接口失败！原因：" + message);
            }
        }

        /// <summary>
        /// Turns a label reply into LabelContent objects, one for each responseList element in
        /// document order. Each object carries that element's labelListArray entries as
        /// LabelFields.
        /// </summary>
        public static List<LabelContent> ParseLabelContents(string xmlResponse)
        {
            // 定义所需的XML命名空间
            XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
            // Only the response element is namespace-qualified. The elements return, responseList
            // and everything below them are matched without a namespace, so a reply that qualifies
            // those names would not be found.
            XNamespace ws = "http://miGetAllLabelContentsBySfc.ws.velnovan.com/";
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

            // 将XML字符串解析为XDocument对象
            XDocument doc = XDocument.Parse(xmlResponse,LoadOptions.SetLineInfo);

            // 定位到返回结果中的核心数据区域
            XElement returnElement = doc.Element(soapenv + "Envelope")?
                                        .Element(soapenv + "Body")?
                                        .Element(ws + "getAllLabelContentsResponse")?
                                        .Element("return");

            // A missing step anywhere on the Envelope, Body, response and return path gives null
            // through the ?. chain and ends here in a plain Exception. Text that is not
            // well-formed already throws earlier, from XDocument.Parse.
            if (returnElement == null)
                throw new Exception("Invalid XML: Missing SOAP Envelope/Body/return structure");

            // A return element with no responseList children gives an empty list, not an
            // exception.
            List<LabelContent> contents = new List<LabelContent>();

            // 循环遍历所有 responseList 元素
            foreach (XElement responseListElement in returnElement.Elements("responseList"))
            {
                // 初始化LabelContent对象
                LabelContent labelContent = new LabelContent
                {
                    Code = (string)responseListElement.Element("code") ?? string.Empty,
                    Message = (string)responseListElement.Element("message") ?? string.Empty,
                    TemplateVersion = (string)responseListElement.Element("templateVersion") ?? string.Empty,
                    Sfc = (string)responseListElement.Element("sfc") ?? string.Empty,
                    SysPn = (string)responseListElement.Element("sysPn") ?? string.Empty
                };


                // 使用LINQ查询所有labelListArray子节点
                foreach (XElement labelArrayElement in responseListElement.Elements("labelListArray"))
                {
                    // Casting a missing child element to string gives null, so an absent field,
                    // value or formula becomes an empty string.
                    LabelField labelField = new LabelField
                    {
                        Field = (string)labelArrayElement.Element("field") ?? string.Empty,
                        Value = (string)labelArrayElement.Element("value") ?? string.Empty,
                        Formula = (string)labelArrayElement.Element("formula") ?? string.Empty
                    };
                    // Fields are appended in the order their labelListArray elements appear.
                    labelContent.LabelFields.Add(labelField);

                }

                contents.Add(labelContent);



            }
            return contents;
        }

        // 资源互锁 首件专门接口
        public static void Call_dataCollectForResourceInspect(String opName, DataTable dt_quality, out String code, out String message)
        {
            // The configuration key dataCollectForResourceInspectTask differs from the method name
            // and from the ND_Api method it calls.
            String Api_string = "dataCollectForResourceInspectTask";

            // 查询接口是否启用
            String api_enable;
            DataTable api_info;
            MisDataFun.GetApiEnable(Api_string, opName, "", out api_enable, out api_info);

            // 读取接口参数
            DataTable Api_Params;
            // The parameter lookup comes right after the enable query. A non-"0" code is logged
            // and returned before any request is built.
            MisDataFun.GetApiParams(Api_string, opName, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }
            // 读取操作编号
            String operation;
            String resource;
            MisDataFun.GetApiParams_operation(opName, out operation, out resource, out code, out message);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", message);
                return;
            }

            // 生成 首件数据上传 dataCollectForResourceInspect 对象
            DataCollectForResourceInspect api_obj = new DataCollectForResourceInspect();
            // Besides the common upload fields, the rows supply dcMode and dcSequence.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroup":
                        api_obj.dcGroup = defaultValue?.ToString() ?? "";
                        break;
                    case "dcMode":
                        api_obj.dcMode = defaultValue?.ToString() ?? "";
                        break;
                    case "dcGroupRevision":
                        api_obj.dcGroupRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "operation":
                        api_obj.operation = operation;
                        break;
                    case "operationRevision":
                        api_obj.operationRevision = defaultValue?.ToString() ?? "";
                        break;
                    case "resource":
                        api_obj.resource = resource;
                        break;
                    case "user":
                        api_obj.user = defaultValue?.ToString() ?? "";
                        break;

                    case "dcSequence":
                        api_obj.dcSequence = defaultValue?.ToString() ?? "";
                        break;
                }
            }

            // At least one quality row is needed, because the product code is read from the first
            // row only and an empty table throws here. The cell must also convert to an integer;
            // Convert.ToInt32 throws on text that is not a number or on DBNull.
            int productGroup = Convert.ToInt32(dt_quality.Rows[0]["产品代码"]);// 为1 单包 2 双包
            // Only station OP320 remaps dcSequence after the row loop: product code 2 gives B1, 3
            // gives B2 and 4 gives B3. Any other code keeps the configured value.
            if (opName == "OP320")
            {
                if (productGroup == 2)
                    api_obj.dcSequence = "B1";
                if (productGroup == 3)
                    api_obj.dcSequence = "B2";
                if (productGroup == 4)
                    api_obj.dcSequence = "B3";
            }
            // 质量点
            List<ParametricData> parametricDataList = new List<ParametricData>();
            // This table uses different column names from the other uploads. The item-code column
            // feeds name and the measured-value column feeds value, while dataType is read as
            // elsewhere.
            for (int i = 0; i < dt_quality.Rows.Count; i++)
            {
                parametricDataList.Add(new ParametricData()
                {
                    name = dt_quality.Rows[i]["检测项目代码"].ToString(),
                    value = dt_quality.Rows[i]["测量值"].ToString(),
                    dataType = dt_quality.Rows[i]["dataType"].ToString()
                });
            }
            api_obj.parametricDataArray = parametricDataList;

            // 调用接口函数
            MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用首件数据上传接口");
            // ND_Api sets code and message for the upload.
            ND_Api.dataCollectForResourceInspect(Api_string, opName, api_obj, out code, out message);

            // 接口结果处理 日志记录
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(opName, "INFO", "MOM", "调用首件数据上传接口成功！");
            }
            else
            {
                MisDataFun.LogRecording_OP(opName, "ERROR", "MOM", "调用首件数据上传接口失败！原因：" + message);
                // Unlike the other methods, a failed upload also throws, so callers must catch it.
                // The out code and message are already set when the exception leaves.
                throw new Exception("首件数据上传失败！原因：" + message);
            }
        }

        // 获取SFC状态及操作编号接口（2.3.x）
        public static void Call_getSfcStatusAndOperation(String barcode, out String statusBO, out String operation,
            out String productStatus, out String opStation, out String code, out String message)
        {
            // All four result strings start empty, so every early return gives them a defined
            // value.
            statusBO = "";
            operation = "";
            productStatus = "";
            opStation = "";
            
            // 接口名称（需与MES端配置一致）
            String Api_string = "getSfcStatusAndOperation";
            // 日志统一使用通用标识"API"（与OP313一致）
            String logIdentifier = "API";
            
            // 1. 检查接口是否启用
            string api_enable;
            DataTable api_info;
            // The configuration lookups get "API" where the other methods pass the station name,
            // so this interface's rows are found under that identifier.
            MisDataFun.GetApiEnable(Api_string, logIdentifier, "", out api_enable, out api_info);
            if (api_info.Rows.Count == 0)
            {
                MisDataFun.LogRecording_OP(logIdentifier, "WARNING", "MOM", 
                    $"{barcode}该接口未配置，无法查询产品状态！");
                code = "500";
                message = "该接口未配置";
                return;
            }
            // Both the unconfigured and the disabled case return "500"; this query has no offline
            // pass.
            if (api_enable == "0")
            {
                MisDataFun.LogRecording_OP(logIdentifier, "WARNING", "MOM", 
                    $"{barcode}产品状态查询接口被禁用!");
                code = "500";
                message = "接口被禁用";
                return;
            }

            // 2. 读取接口参数
            DataTable Api_Params;
            MisDataFun.GetApiParams(Api_string, logIdentifier, out code, out message, out Api_Params);
            if (code != "0")
            {
                MisDataFun.LogRecording_OP(logIdentifier, "ERROR", "MOM", message);
                return;
            }

            // 3. 构造请求参数
            GetSfcStatusAndOperationParams api_obj = new GetSfcStatusAndOperationParams();
            // Only site is read from the rows, and barcode is set from the argument afterwards.
            foreach (DataRow row in Api_Params.Rows)
            {
                string paramName = row["参数名称"].ToString();
                object defaultValue = row["默认值"];
                switch (paramName)
                {
                    case "site":
                        api_obj.site = defaultValue?.ToString() ?? "";
                        break;
                }
            }
            api_obj.barcode = barcode;

            // 4. 调用MES接口查询产品状态
            MisDataFun.LogRecording_OP(logIdentifier, "INFO", "MOM", 
                $"调用产品状态查询接口，barcode={barcode}");
            
            string responseXml;
            // This call returns the raw response XML along with code and message. The XML is read
            // only when code is "0".
            ND_Api.getSfcStatusAndOperation(Api_string, logIdentifier, api_obj, out responseXml, out code, out message);

            // 5. 接口结果处理：解析Status_BO、Operation，并调用存储过程获取产品状态和工位号
            if (code == "0")
            {
                MisDataFun.LogRecording_OP(logIdentifier, "INFO", "MOM",
                    $"调用产品状态查询接口成功！barcode={barcode}");
                
                // Everything after a successful call runs inside this try. An XML parse failure,
                // or an exception from the stored-procedure call, becomes code "500" with the
                // exception message.
                try
                {
                    // 解析SOAP返回的XML
                    System.Xml.Linq.XDocument responseDoc = System.Xml.Linq.XDocument.Parse(responseXml);
                    
                    // 从XML中提取Status_BO和Operation值
                    foreach (var element in responseDoc.Descendants())
                    {
                        // Every descendant is matched by local name regardless of namespace. If
                        // Status_BO or Operation appears more than once, the last occurrence wins.
                        if (element.Name.LocalName == "Status_BO")
                        {
                            statusBO = element.Value;
                        }
                        if (element.Name.LocalName == "Operation")
                        {
                            operation = element.Value;
                        }
                    }

                    // 调用数据库存储过程，根据Status_BO和Operation查询产品状态和工位号
                    if (!string.IsNullOrEmpty(statusBO) && !string.IsNullOrEmpty(operation))
                    {
                        // The procedure runs only when both values were found. If either is
                        // missing, code stays "0" and productStatus and opStation stay empty, so
                        // callers must check those as well.
                        SqlParameter[] spParams = new SqlParameter[2];
                        spParams[0] = new SqlParameter("@产品状态代码", statusBO);
                        spParams[1] = new SqlParameter("@操作编号", operation);
                        
                        DataTable resultTable;
                        string resultMessage;
                        DataLinkMesWork1.DataAccess.ExecuteStoredProcedure(
                            "MOM_产品状态转换_查询",
                            ref spParams,
                            out resultTable,
                            out resultMessage
                        );

                        // A procedure result is used only when it has no message and at least one
                        // row, and then only its first row is taken. No message and no rows also
                        // leaves the outputs empty with code "0".
                        if (string.IsNullOrEmpty(resultMessage) && resultTable.Rows.Count > 0)
                        {
                            productStatus = resultTable.Rows[0]["产品状态"]?.ToString() ?? "";
                            opStation = resultTable.Rows[0]["工位号"]?.ToString() ?? "";
                        }
                        else if (!string.IsNullOrEmpty(resultMessage))
                        {
                            // A non-empty procedure message turns the overall result into "500",
                            // even though the server call itself succeeded.
                            code = "500";
                            message = resultMessage;
                            MisDataFun.LogRecording_OP(logIdentifier, "ERROR", "MOM", 
                                $"调用存储过程转换失败：{resultMessage}");
                        }
                    }
                }
                catch (Exception parseEx)
                {
                    code = "500";
                    message = parseEx.Message;
                    MisDataFun.LogRecording_OP(logIdentifier, "ERROR", "MOM", 
                        $"解析返回结果失败：{parseEx.Message}");
                }
            }
            else
            {
                // A failed server call leaves all four result strings empty and returns the
                // server's code and message.
                MisDataFun.LogRecording_OP(logIdentifier, "ERROR", "MOM", 
                    $"调用产品状态查询接口失败！barcode={barcode}，原因：{message}");
            }
        }

    }

}
