/*
 * Builds SOAP envelopes for a set of manufacturing web-service operations from parameter objects,
 * posts them over HTTP and hands back a result code and message. Each public operation method
 * escapes the fields it uses and fills them into a fixed envelope template. It then passes the
 * text to one of three cmdApi overloads: one also reads an sfc value from the reply, one returns
 * only code and message, and one also returns the raw reply XML. Every overload first asks
 * GetApiAuth for the user, password, timeout and address, and sends the request only when that
 * lookup yields code "0". It then passes the outcome to RecordApiLog, which appends an entry to a
 * daily text file under LocalPath_Log and records the call through RecordApiContent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Net;
using System.IO;
using System.Data;


namespace MisDataSaveDate
{
    /// <summary>
    /// Every member is static and calls keep their state in locals. The one shared value is
    /// LocalPath_Log, so every caller writes into the same log tree, and calls for the same folder
    /// and opName on the same day append to one file.
    /// </summary>
    public class ND_Api
    {
        /// <summary>
        /// Every value placed inside an element goes through here, so XML-significant characters
        /// are sent as entities; for example "A&amp;B&lt;1&gt;" becomes
        /// "A&amp;amp;B&amp;lt;1&amp;gt;". The parameter is an object and passes through
        /// Convert.ToString first. A null therefore becomes an empty string and yields an empty
        /// element, and a non-string value is rendered with the current culture.
        /// </summary>
        private static string EscapeXml(object value)
        {
            return System.Security.SecurityElement.Escape(Convert.ToString(value));
        }

        /// <summary>
        /// 申请条码
        /// </summary>
        public static void miReleaseSfcWithActivity(string apiName, string opName, MiReleaseSfcWithActivityParams miReleaseSfcWithActivityParams, out string sfc, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "申请条码：miReleaseSfcWithActivity";
            // string.Format fills {0} to {7} in argument order. Braces inside the arguments are
            // not interpreted, but any literal brace added to this template would have to be
            // doubled as {{ or }}.
            string requestContent = string.Format(@"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:miReleaseSfcWithActivity>
                         <!--Optional:-->
                         <ReleaseSfcWithActivityRequest>
                            <site>{0}</site>
                            <resource>{1}</resource>
                            <operation>{2}</operation>
                            <operationRevision>{3}</operationRevision>
                            <sfcQty>{4}</sfcQty>
                            <activity>{5}</activity>
                            <user>{6}</user>
                            <modeProcessSFC>{7}</modeProcessSFC>
                         </ReleaseSfcWithActivityRequest>
                      </mac:miReleaseSfcWithActivity>
                   </soapenv:Body>
                </soapenv:Envelope>
                ", EscapeXml(miReleaseSfcWithActivityParams.site), EscapeXml(miReleaseSfcWithActivityParams.resource), EscapeXml(miReleaseSfcWithActivityParams.operation), EscapeXml(miReleaseSfcWithActivityParams.operationRevision), EscapeXml(miReleaseSfcWithActivityParams.sfcQty), EscapeXml(miReleaseSfcWithActivityParams.activity), EscapeXml(miReleaseSfcWithActivityParams.user), EscapeXml(miReleaseSfcWithActivityParams.modeProcessSFC));

            // Only this operation uses the seven-parameter cmdApi. Its argument order differs from
            // the other overloads: requestContent comes second and sfc is the last, output
            // argument. The sfc handed back and logged is the one read from the reply, so a call
            // that fails before a reply is parsed logs and returns an empty sfc.
            cmdApi(apiName, requestContent, opName, apiNameCreateFile, out code, out message,out sfc);
        }

        /// <summary>
        /// 电芯校验
        /// </summary>
        public static void miCheckInventoryAttributes(string apiName, string opName, MiCheckInventoryAttributes miCheckInventoryAttributes, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "电芯校验：miCheckInventoryAttributes";
            string requiredQuantity = "";
            string inventoryElements = "";

            // Emits one inventoryArray element per list entry, each escaped on its own. With
            // entries "A1" and "B2" the result is " <inventoryArray>A1</inventoryArray>
            // <inventoryArray>B2</inventoryArray>", and an empty list emits nothing, so the
            // request then carries no inventory elements.
            for (int i = 0; i < miCheckInventoryAttributes.inventoryArray.Count; i++)
            {
                inventoryElements = inventoryElements + " <inventoryArray>" + EscapeXml(miCheckInventoryAttributes.inventoryArray[i]) + "</inventoryArray>";                
            }
            // Placeholder {8} receives requiredQuantity, which is always empty here, so it is sent
            // as an empty element. {9} receives the repeated inventory elements.
            string requestContent = string.Format(@"
               <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:miCheckInventoryAttributes>
                         <!--Optional:-->
                         <CheckInventoryAttributesRequest>
                            <site>{0}</site>
                            <sfc>{1}</sfc>
                            <operation>{2}</operation>
                            <operationRevision>{3}</operationRevision>
                            <resource>{4}</resource>
                            <user>{5}</user>
                            <activityId>{6}</activityId>
                            <modeCheckInventory>{7}</modeCheckInventory>
                            <requiredQuantity>{8}</requiredQuantity>
                            {9}
                         </CheckInventoryAttributesRequest>
                      </mac:miCheckInventoryAttributes>
                   </soapenv:Body>
                </soapenv:Envelope>
                ", EscapeXml(miCheckInventoryAttributes.site), EscapeXml(miCheckInventoryAttributes.sfc), EscapeXml(miCheckInventoryAttributes.operation), EscapeXml(miCheckInventoryAttributes.operationRevision), EscapeXml(miCheckInventoryAttributes.resource), EscapeXml(miCheckInventoryAttributes.user), EscapeXml(miCheckInventoryAttributes.activityId), EscapeXml(miCheckInventoryAttributes.modeCheckInventory), requiredQuantity, inventoryElements);

            // The request's own sfc is passed as the value written to the log, since this overload
            // takes sfc from the caller rather than from the reply.
            cmdApi(apiName, miCheckInventoryAttributes.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }

        /// <summary>
        /// 电芯K值
        /// </summary>
        public static void cellCustomDCCheck(string apiName, string opName, CellCustomDCCheck cellCustomDCCheck, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "电芯K值：cellCustomDCCheck";
            // Built from the inside out. For each inventory entry, its name/value pairs are
            // concatenated first. That text is then wrapped, together with inventoryId and
            // marking, into one inventoryList element and appended here.
            string inventoryListElements = "";

            for (int i = 0; i < cellCustomDCCheck.inventoryList.Count; i++)
            {
                List<InventoryData> inventoryDatalist = cellCustomDCCheck.inventoryList[i].inventoryDatalist;
                // Reset for every outer entry, so name/value pairs from one inventory entry never
                // leak into the next entry's element.
                string inventoryDataElements = "";
                for (int m = 0; m < inventoryDatalist.Count; m++)
                {
                    inventoryDataElements = inventoryDataElements + @"
                        <inventoryDatalist>
                            <name>" + EscapeXml(inventoryDatalist[m].name) + @"</name>
                            <value>" + EscapeXml(inventoryDatalist[m].value) + @"</value>
                        </inventoryDatalist>
                    ";
                }

                inventoryListElements = inventoryListElements + @" 
                    <inventoryList>
                        <inventoryId>" + EscapeXml(cellCustomDCCheck.inventoryList[i] .inventoryId)+ @"</inventoryId>
                        <marking>" + EscapeXml(cellCustomDCCheck.inventoryList[i].marking) + @"</marking>
                        " + inventoryDataElements + @"
                    </inventoryList>
                ";
            }

            // Assembled by concatenation rather than string.Format. The scalar fields are escaped
            // here, while inventoryListElements is inserted as it is because its values were
            // already escaped when it was built; escaping it again would turn its tags into text.
            string requestContent = @"
               <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:cus=""http://customcelldc.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <cus:cellCustomDCCheck>
                         <Request>
                            <site>"+ EscapeXml(cellCustomDCCheck.site) + @"</site>
                            <dcSequence>" + EscapeXml(cellCustomDCCheck.dcSequence) + @"</dcSequence>
                            <user>" + EscapeXml(cellCustomDCCheck.user) + @"</user>
                            <Multispec>" + EscapeXml(cellCustomDCCheck.Multispec) + @"</Multispec>
                            <operation>" + EscapeXml(cellCustomDCCheck.operation) + @"</operation>
                            <resource>" + EscapeXml(cellCustomDCCheck.resource)+ @"</resource>
                            " + inventoryListElements + @"
                         </Request>
                      </cus:cellCustomDCCheck>
                   </soapenv:Body>
                </soapenv:Envelope>";

            // No single sfc identifies this request, so the log's sfc column receives an empty
            // string and the inventory IDs appear only inside the logged request body.
            cmdApi(apiName, "", requestContent, opName, apiNameCreateFile, out code, out message);
        }





        /// <summary>
        /// 产品进站
        /// </summary>
        public static void sfcStart(string apiName, string opName, SfcStart sfcStart, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品进站：sfcStart";
            // sfcArray is escaped and sent as the text of a single element; it is not split into
            // repeated elements, so whatever the field holds goes out as one value.
            string requestContent = @"
               <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machine.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:sfcStart>
                         <StartSfcRequest>
                            <site>"+ EscapeXml(sfcStart.site) + @"</site>
                            <user>" + EscapeXml(sfcStart.user) + @"</user>
                            <operation>" + EscapeXml(sfcStart.operation) + @"</operation>
                            <operationRevision>" + EscapeXml(sfcStart.operationRevision) + @"</operationRevision>
                            <resource>" + EscapeXml(sfcStart.resource) + @"</resource>
                            <sfcArray>" + EscapeXml(sfcStart.sfcArray) + @"</sfcArray>
                         </StartSfcRequest>
                      </mac:sfcStart>
                   </soapenv:Body>
                </soapenv:Envelope>
                ";

            // The same sfcArray string also fills the sfc column of the log entry.
            cmdApi(apiName, sfcStart.sfcArray, requestContent, opName, apiNameCreateFile, out code, out message);
        }
        /// <summary>
        /// 产品进站,返回质量数据
        /// </summary>
        public static void miFindCustomAndSfcData(string apiName, string opName, MiFindCustomAndSfcData miFindCustomAndSfcData, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品进站：miFindCustomAndSfcData";

            // Nine placeholders, {0} to {8}, filled in argument order. The modeProcessSfc field
            // feeds the modeProcessSFC element, whose capitalisation differs from the field name.
            string requestContent = string.Format(@"
         <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"">
           <soapenv:Header/>
           <soapenv:Body>
              <mac:miFindCustomAndSfcData>
                 <FindCustomAndSfcDataRequest>
                    <site>{0}</site>
                    <operation>{1}</operation>
                    <operationRevision>{2}</operationRevision>
                    <resource>{3}</resource>
                    <masterDataArray>{4}</masterDataArray>
                    <user>{5}</user>
                    <activity>{6}</activity>
                    <sfc>{7}</sfc>
                    <modeProcessSFC>{8}</modeProcessSFC>
                 </FindCustomAndSfcDataRequest>
              </mac:miFindCustomAndSfcData>
           </soapenv:Body>
        </soapenv:Envelope>

                ", EscapeXml(miFindCustomAndSfcData.site), EscapeXml(miFindCustomAndSfcData.operation), EscapeXml(miFindCustomAndSfcData.operationRevision), EscapeXml(miFindCustomAndSfcData.resource), EscapeXml(miFindCustomAndSfcData.masterDataArray), EscapeXml(miFindCustomAndSfcData.user), EscapeXml(miFindCustomAndSfcData.activity), EscapeXml(miFindCustomAndSfcData.sfc), EscapeXml(miFindCustomAndSfcData.modeProcessSfc));

            // The request's sfc is the value written to the log.
            cmdApi(apiName, miFindCustomAndSfcData.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }


        /// <summary>
        /// 产品状态检查
        /// </summary>
        public static void miCheckSFCStatusEx(string apiName, string opName, MiCheckSFCStatusEx miCheckSFCStatusEx, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品进站：miCheckSFCStatusEx";
            // Only site, operation, operationRevision and sfc are sent. They are wrapped in an
            // element named ChangeSFCStatusExRequest, and renaming that element changes what the
            // service receives.
            string requestContent = @"
         <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"">
            <soapenv:Header/>
            <soapenv:Body>
                <mac:miCheckSFCStatusEx>
                    <ChangeSFCStatusExRequest>
                    <site>" + EscapeXml(miCheckSFCStatusEx.site) + @"</site>
                    <operation>" + EscapeXml(miCheckSFCStatusEx.operation) + @"</operation>
                    <operationRevision>" + EscapeXml(miCheckSFCStatusEx.operationRevision) + @"</operationRevision>
                    <sfc>" + EscapeXml(miCheckSFCStatusEx.sfc) + @"</sfc>
                    </ChangeSFCStatusExRequest>
                </mac:miCheckSFCStatusEx>
            </soapenv:Body>
        </soapenv:Envelope>


                ";


            // The request's sfc is the value written to the log.
            cmdApi(apiName, miCheckSFCStatusEx.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }
        /// <summary>
        /// 产品出站
        /// </summary>
        public static void dataCollectForSfcEx(string apiName, string opName, DataCollectForSfcEx dataCollectForSfcEx, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品出站：dataCollectForSfcEx";
            string parametricDataElements = "";
            List<ParametricData> lParametricData = dataCollectForSfcEx.parametricDataArray;
            // Each parametric entry becomes one parametricDataArray block with name, value and
            // dataType; an empty list produces no blocks at all.
            for (int i = 0; i < lParametricData.Count; i++)
            {
                // dataType is upper-cased with the current culture before escaping, so "number" is
                // sent as "NUMBER". The other data-collection methods send dataType unchanged.
                parametricDataElements = parametricDataElements + @"
                    <parametricDataArray>
                        <name>" + EscapeXml(lParametricData[i].name) + @"</name>
                        <value>" + EscapeXml(lParametricData[i].value) + @"</value>
                        <dataType>" + EscapeXml((lParametricData[i].dataType).ToUpper()) + @"</dataType>
                    </parametricDataArray>
                    ";
            }

            // {0} to {9} carry escaped scalar fields. {10} receives the prebuilt parameter blocks
            // unescaped, so their tags stay markup.
            string requestContent = string.Format(@"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machine.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:dataCollectForSfcEx>
                         <!--Optional:-->
                         <SfcDcExRequest>
                            <site>{0}</site>
                            <sfc>{1}</sfc>
                            <dcGroup>{2}</dcGroup>
                            <dcGroupRevision>{3}</dcGroupRevision>
                            <operation>{4}</operation>
                            <operationRevision>{5}</operationRevision>
                            <resource>{6}</resource>
                            <user>{7}</user>
                            <activityId>{8}</activityId>
                            <modeProcessSfc>{9}</modeProcessSfc>
                            {10}
                         </SfcDcExRequest>
                      </mac:dataCollectForSfcEx>
                   </soapenv:Body>
                </soapenv:Envelope>
                ", EscapeXml(dataCollectForSfcEx.site), EscapeXml(dataCollectForSfcEx.sfc), EscapeXml(dataCollectForSfcEx.dcGroup), EscapeXml(dataCollectForSfcEx.dcGroupRevision), EscapeXml(dataCollectForSfcEx.operation), EscapeXml(dataCollectForSfcEx.operationRevision), EscapeXml(dataCollectForSfcEx.resource), EscapeXml(dataCollectForSfcEx.user), EscapeXml(dataCollectForSfcEx.activityId), EscapeXml(dataCollectForSfcEx.modeProcessSfc), parametricDataElements);

            // The request's sfc is the value written to the log.
            cmdApi(apiName, dataCollectForSfcEx.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }




        /// <summary>
        /// 产品出站(模组电测)
        /// </summary>
        public static void dataCollectForMoudleTest(string apiName, string opName, DataCollectForMoudleTest dataCollectForMoudleTest, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品出站：dataCollectForMoudleTest";
            string parametricDataElements = "";
            List<ParametricData> lParametricData = dataCollectForMoudleTest.parametricDataArray;
            for (int i = 0; i < lParametricData.Count; i++)
            {
                // The same block layout as dataCollectForSfcEx, except that dataType is sent
                // exactly as supplied, without upper-casing.
                parametricDataElements = parametricDataElements + @"
                    <parametricDataArray>
                        <name>" + EscapeXml(lParametricData[i].name) + @"</name>
                        <value>" + EscapeXml(lParametricData[i].value) + @"</value>
                        <dataType>" + EscapeXml(lParametricData[i].dataType) + @"</dataType>
                    </parametricDataArray>
                    ";
            }

            // The envelope uses the dataCollectForModuleTest operation element with a
            // DcForModuleTestRequest body; field order and the {10} parameter slot match
            // dataCollectForSfcEx.
            string requestContent = string.Format(@"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machine.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:dataCollectForModuleTest>
                         <DcForModuleTestRequest>
                            <site>{0}</site>
                            <sfc>{1}</sfc>
                            <dcGroup>{2}</dcGroup>
                            <dcGroupRevision>{3}</dcGroupRevision>
                            <operation>{4}</operation>
                            <operationRevision>{5}</operationRevision>
                            <resource>{6}</resource>
                            <user>{7}</user>
                            <activityId>{8}</activityId>
                            <modeProcessSfc>{9}</modeProcessSfc>
                            {10}
                        </DcForModuleTestRequest>
                     </mac:dataCollectForModuleTest>
                   </soapenv:Body>
                </soapenv:Envelope>
                ", EscapeXml(dataCollectForMoudleTest.site), EscapeXml(dataCollectForMoudleTest.sfc), EscapeXml(dataCollectForMoudleTest.dcGroup), EscapeXml(dataCollectForMoudleTest.dcGroupRevision), EscapeXml(dataCollectForMoudleTest.operation), EscapeXml(dataCollectForMoudleTest.operationRevision), EscapeXml(dataCollectForMoudleTest.resource), EscapeXml(dataCollectForMoudleTest.user), EscapeXml(dataCollectForMoudleTest.activityId), EscapeXml(dataCollectForMoudleTest.modeProcessSfc), parametricDataElements);

            // The request's sfc is the value written to the log.
            cmdApi(apiName, dataCollectForMoudleTest.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }


        /// <summary>
        /// 产品完工
        /// </summary>
        public static void sfcComplete(string apiName, string opName, SfcComplete sfcComplete, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "产品出站：sfcComplete";
            // Carries the same six fields as sfcStart, wrapped in CompleteSfcRequest instead of
            // StartSfcRequest.
            string requestContent = @"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machine.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:sfcComplete>
                         <CompleteSfcRequest>
                            <site>" + EscapeXml(sfcComplete.site) + @"</site>
                            <user>" + EscapeXml(sfcComplete.user) + @"</user>
                            <operation>" + EscapeXml(sfcComplete.operation) + @"</operation>
                            <operationRevision>" + EscapeXml(sfcComplete.operationRevision) + @"</operationRevision>
                            <resource>" + EscapeXml(sfcComplete.resource) + @"</resource>
                            <sfcArray>" + EscapeXml(sfcComplete.sfcArray) + @"</sfcArray>
                         </CompleteSfcRequest>
                      </mac:sfcComplete>
                   </soapenv:Body>
                </soapenv:Envelope>
                
            ";
            // sfcArray doubles as the logged sfc, as in sfcStart.
            cmdApi(apiName, sfcComplete.sfcArray, requestContent, opName, apiNameCreateFile, out code, out message);
        }

        /// <summary>
        /// 物料装配
        /// </summary>
        public static void miAssmebleAndCollectDataForSfc(string apiName, string opName, MiAssmebleAndCollectDataForSfc miAssmebleAndCollectDataForSfc, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "物料装配：miAssmebleAndCollectDataForSfc";

            // A two-level build. For example, an item with inventory "M1", qty 2 and one field
            // ("LOT", "X9") produces one inventoryArray element holding inventory M1, qty 2 and
            // one assemblyDataFields block with attribute LOT and value X9.
            string inventoryElements = "";
            List<InventoryItem> lInventoryArray = miAssmebleAndCollectDataForSfc.inventoryArray;
            for (int i = 0; i < lInventoryArray.Count; i++)
            {
                // Cleared for each inventory item, so every item carries only its own assembly
                // data fields.
                string assemblyDataElements = "";
                List<AssemblyDataField> lAssemblyDataFields = lInventoryArray[i].assemblyDataFields;
                for (int j = 0; j < lAssemblyDataFields.Count; j++)
                {
                    assemblyDataElements = assemblyDataElements + @"
                        <assemblyDataFields>
                            <attribute>" + EscapeXml(lAssemblyDataFields[j].attribute) + @"</attribute>
                            <value>" + EscapeXml(lAssemblyDataFields[j].value) + @"</value>
                        </assemblyDataFields>
                    ";
                }

                inventoryElements = inventoryElements + @"
                    <inventoryArray>
                    <inventory>" + EscapeXml(lInventoryArray[i].inventory) + @"</inventory>
                    <qty>" + EscapeXml(lInventoryArray[i].qty) + @"</qty>
                    " + assemblyDataElements + @"
                    </inventoryArray>
                ";
            }

            // {0} to {8} carry the escaped scalar fields, ending with partialAssembly. {9} inserts
            // the prebuilt inventory blocks without further escaping.
            string requestContent = string.Format(@"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"" xmlns:prod=""http://www.sap.com/me/production"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:miAssmebleAndCollectDataForSfc>
                         <AssembleAndCollectDataForSfcRequest>
                            <site>{0}</site>
                            <sfc>{1}</sfc>
                            <operation>{2}</operation>
                            <operationRevision>{3}</operationRevision>
                            <resource>{4}</resource>
                            <user>{5}</user>
                            <activityId>{6}</activityId>
                            <modeProcessSFC>{7}</modeProcessSFC>
                            <partialAssembly>{8}</partialAssembly>
                            {9}
                         </AssembleAndCollectDataForSfcRequest>
                      </mac:miAssmebleAndCollectDataForSfc>
                   </soapenv:Body>
                </soapenv:Envelope>
                ", EscapeXml(miAssmebleAndCollectDataForSfc.site), EscapeXml(miAssmebleAndCollectDataForSfc.sfc), EscapeXml(miAssmebleAndCollectDataForSfc.operation), EscapeXml(miAssmebleAndCollectDataForSfc.operationRevision), EscapeXml(miAssmebleAndCollectDataForSfc.resource), EscapeXml(miAssmebleAndCollectDataForSfc.user), EscapeXml(miAssmebleAndCollectDataForSfc.activityId), EscapeXml(miAssmebleAndCollectDataForSfc.modeProcessSFC), EscapeXml(miAssmebleAndCollectDataForSfc.partialAssembly), inventoryElements);


            // The request's sfc is the value written to the log.
            cmdApi(apiName, miAssmebleAndCollectDataForSfc.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }

        /// <summary>
        /// 获取打印配置
        /// </summary>
        public static void getAllLabelContents(string apiName, string opName, GetAllLabelContents getAllLabelContents, out string responseContent, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "获取打印配置：getAllLabelContents";
            // sfcList, item, languageCode, Y and activity are each sent as a single escaped
            // element, whatever their content.
            string requestContent = @"
                <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mig=""http://miGetAllLabelContentsBySfc.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mig:getAllLabelContents>
                         <GetAllLabelContentsBySfcRequest>
                            <site>" + EscapeXml(getAllLabelContents.site) + @"</site>
                            <sfcList>" + EscapeXml(getAllLabelContents.sfcList) + @"</sfcList>
                            <item>" + EscapeXml(getAllLabelContents.item) + @"</item>
                            <languageCode>" + EscapeXml(getAllLabelContents.languageCode) + @"</languageCode>
                            <Y>" + EscapeXml(getAllLabelContents.Y) + @"</Y>
                            <activity>" + EscapeXml(getAllLabelContents.activity) + @"</activity>
                         </GetAllLabelContentsBySfcRequest>
                      </mig:getAllLabelContents>
                   </soapenv:Body>
                </soapenv:Envelope>
                ";
            // Uses the overload that also returns the raw reply XML. The caller gets it in
            // responseContent, which stays empty whenever the request is skipped or ends in a
            // WebException.
            cmdApi(apiName, getAllLabelContents.sfcList, requestContent, opName, apiNameCreateFile, out responseContent, out code, out message);
        }




        /// <summary>
        /// 首件
        /// </summary>
        public static void dataCollectForResourceInspect(string apiName, string opName, DataCollectForResourceInspect dataCollectForResourceInspect, out string code, out string message)
        {
            //加载xml模板
            string apiNameCreateFile = "首件：dataCollectForResourceInspect";
            List<ParametricData> lParametricData = dataCollectForResourceInspect.parametricDataArray;
            string parametricDataElements = "";
            // One parametricDataArray block per entry, with dataType passed through unchanged; the
            // blank lines in each block only add whitespace to the body.
            for (int i = 0; i < lParametricData.Count; i++)
            {
                parametricDataElements = parametricDataElements + @"

                 <parametricDataArray>
                    <name>" + EscapeXml(lParametricData[i].name) + @"</name>
                    <value>" + EscapeXml(lParametricData[i].value) + @"</value>
                    <dataType>" + EscapeXml(lParametricData[i].dataType) + @"</dataType>
                </parametricDataArray>

                ";

            }
            // The parameter blocks follow dcSequence inside the request element; an empty
            // parameter list leaves only the ten scalar fields.
            string requestContent = @"
                 <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:dat=""http://datacollectforresourceinspect.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <dat:dataCollectForResourceInspectTask>
                         <DataCollectForResourceInspectTaskRequest>
                            <site>" + EscapeXml(dataCollectForResourceInspect.site) + @"</site>
                            <user>" + EscapeXml(dataCollectForResourceInspect.user) + @"</user>
                            <dcMode>" + EscapeXml(dataCollectForResourceInspect.dcMode) + @"</dcMode>
                            <executeMode>" + EscapeXml(dataCollectForResourceInspect.executeMode) + @"</executeMode>
                            <resource>" + EscapeXml(dataCollectForResourceInspect.resource) + @"</resource>
                            <operation>" + EscapeXml(dataCollectForResourceInspect.operation) + @"</operation>
                            <operationRevision>" + EscapeXml(dataCollectForResourceInspect.operationRevision) + @"</operationRevision>
                            <dcGroup>" + EscapeXml(dataCollectForResourceInspect.dcGroup) + @"</dcGroup>
                            <dcGroupRevision>" + EscapeXml(dataCollectForResourceInspect.dcGroupRevision) + @"</dcGroupRevision>
                            <dcSequence>" + EscapeXml(dataCollectForResourceInspect.dcSequence) + @"</dcSequence>
                                " + parametricDataElements + @"
                         </DataCollectForResourceInspectTaskRequest>
                      </dat:dataCollectForResourceInspectTask>
                   </soapenv:Body>
                </soapenv:Envelope>

                ";
            // The request has no sfc field, so the log's sfc column is empty for this operation.
            cmdApi(apiName, "", requestContent, opName, apiNameCreateFile, out code, out message);
        }

        /// <summary>
        /// 存储过程调用API无响应内容
        /// </summary>
        public static void cmdApi(string apiName, string requestContent, string opName, string apiNameCreateFile, out string code, out string message,out string sfc)
        {
            // Starts empty and changes only when a parsed reply contains an element whose local
            // name is sfc. Any path that ends without such a reply returns and logs "".
            sfc = "";
            code = "9999999";    //设定为一个未知的错误
            message = "未知错误";
            // Both timestamps start as the same moment. responseTime moves only once a reply or
            // WebException arrives, so when the request is skipped the logged duration is about 0
            // ms.
            string requestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            //查询API用户相关权限
            MisDataFunDll.MisDataFun.GetApiAuth(apiName, out string userName, out string password, out int timeOut, out string address, out code, out message);
            //请求报错直接返回，不执行后续工作
            if (code != "0")
            {
            }
            else
            {
                // Reached only when GetApiAuth reported code "0". For any other code no request is
                // made, and GetApiAuth's code and message are what get logged and returned.
                HttpWebRequest MesWebRequest = (HttpWebRequest)WebRequest.Create(address);
                MesWebRequest.Method = "POST";
                MesWebRequest.ContentType = "text/xml";
                // HttpWebRequest.Timeout is in milliseconds and covers GetRequestStream and
                // GetResponse. A timeout surfaces as a WebException with no Response, so message
                // gets ex.Message and code the WebException status (for example "Timeout").
                MesWebRequest.Timeout = timeOut;//设定发送超时
                // Basic authentication: "user:password" is encoded as UTF-8, then Base64, and sent
                // in the Authorization header of this one request.
                string credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                MesWebRequest.Headers.Add("Authorization", "Basic " + credentials);
                try
                {
                    ////写数据请求
                    byte[] sendContent = System.Text.Encoding.UTF8.GetBytes(requestContent);
                    // ContentLength must be the byte count, not the character count. A body
                    // containing one Chinese character is 3 bytes longer in UTF-8 than that one
                    // character, so using the string length would cut the body short.
                    MesWebRequest.ContentLength = sendContent.Length;
                    // The body must be written, and the stream disposed, before GetResponse is
                    // called, because disposing the stream completes the upload of exactly
                    // ContentLength bytes.
                    using (Stream myStream = MesWebRequest.GetRequestStream())
                        myStream.Write(sendContent, 0, sendContent.Length);
                    // GetResponse throws a WebException for a non-success HTTP status, such as a
                    // 500 carrying a SOAP fault, so only success replies are parsed here.
                    using (HttpWebResponse webResponse = (HttpWebResponse)MesWebRequest.GetResponse())//响应正常
                    {
                        using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            string responseContent = myStreamReader.ReadToEnd();

                            responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            // Descendants walks every element in document order and matches on
                            // local name, ignoring namespace prefixes. If several elements are
                            // named code, message or sfc, the last one wins. If none is named
                            // code, code keeps the "0" set by GetApiAuth.
                            XDocument document = XDocument.Parse(responseContent);
                            foreach (var child in document.Descendants())
                            {//循环解析返回字符串

                                if (child.Name.LocalName == "code") { code = child.Value; }
                                if (child.Name.LocalName == "message") { message = child.Value; }                                
                                if (child.Name.LocalName == "sfc") { sfc = child.Value; }
                            }
                        }
                    }
                }
                catch (WebException ex)//异常响应
                {
                    responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // When the server answered with an error status, the raw reply body becomes
                    // the message and the status enum name, such as "InternalServerError" for 500,
                    // becomes the code.
                    if (ex.Response != null)
                    {
                        using (HttpWebResponse webResponse = (HttpWebResponse)ex.Response)//异常响应错误
                        {
                            using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                message = myStreamReader.ReadToEnd();
                                code = webResponse.StatusCode.ToString();

                            }
                        }
                    }
                    else
                    {
                        code = ex.Status.ToString();
                        message = ex.Message;
                    }
                }
            }

            ///记录本地日志文件
            RecordApiLog(apiName, apiNameCreateFile, opName, sfc, requestContent, requestTime, code, message, responseTime);
        }
        

        /// <summary>
        /// 使用存储过程调用API日志表
        /// </summary>
        public static void cmdApi(string apiName, string sfc, string requestContent, string opName, string apiNameCreateFile, out string code, out string message)
        {
            //获取当前时间（精确到毫秒格式：“yyyy-MM-dd HH:mm:ss.fff”）
             code = "9999999";
            // Here sfc is an input used only for the log entry; any sfc element in the reply is
            // ignored.
            message = "未知错误";
            // Both timestamps start equal. responseTime is refreshed only when a reply or
            // WebException arrives, so a skipped request logs a duration of about 0 ms.
            string requestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            //查询API用户相关权限
            MisDataFunDll.MisDataFun.GetApiAuth(apiName, out string userName,out string password, out int timeOut, out string address, out code, out message);
            //请求报错直接返回，不执行后续工作
            if (code != "0")
            {
            }
            else
            {
                // Only runs when GetApiAuth returned code "0"; otherwise its code and message go
                // straight to the log and back to the caller.
                HttpWebRequest MesWebRequest = (HttpWebRequest)WebRequest.Create(address);
                MesWebRequest.Method = "POST";
                MesWebRequest.ContentType = "text/xml";
                MesWebRequest.Timeout = timeOut;//设定发送超时
                string credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                MesWebRequest.Headers.Add("Authorization", "Basic " + credentials);
                try
                {
                    ////写数据请求
                    byte[] sendContent = System.Text.Encoding.UTF8.GetBytes(requestContent);
                    // This is the UTF-8 byte length, which matters for bodies with multi-byte
                    // characters.
                    MesWebRequest.ContentLength = sendContent.Length;
                    using (Stream myStream = MesWebRequest.GetRequestStream())
                        myStream.Write(sendContent, 0, sendContent.Length);
                    using (HttpWebResponse webResponse = (HttpWebResponse)MesWebRequest.GetResponse())//响应正常
                    {
                        using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            string responseContent = myStreamReader.ReadToEnd();
                            responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            // Matching is by local name over all descendants, so a later code or
                            // message element overwrites an earlier one, and a reply without a
                            // code element leaves code at GetApiAuth's "0".
                            XDocument document = XDocument.Parse(responseContent);
                            foreach (var child in document.Descendants())
                            {//循环解析返回字符串

                                if (child.Name.LocalName == "code") { code = child.Value; }
                                if (child.Name.LocalName == "message") { message = child.Value; }

                            }

                        }
                    }
                }
                catch (WebException ex)//异常响应
                {
                    responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // When the exception carries no HTTP response, such as a DNS failure, refused
                    // connection or timeout, the exception text becomes the message and its
                    // status (for example "ConnectFailure") the code.
                    if (ex.Response != null)
                    {
                        // An error status with a body gives the status enum name as code, for
                        // example "InternalServerError", and the whole body text as message.
                        using (HttpWebResponse webResponse = (HttpWebResponse)ex.Response)//异常响应错误
                        {
                            using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                code = webResponse.StatusCode.ToString();
                                message = myStreamReader.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        code = ex.Status.ToString();
                        message = ex.Message;
                    }
                }
            }

            ///记录本地日志文件
            RecordApiLog(apiName, apiNameCreateFile,  opName,  sfc,  requestContent,  requestTime,  code,  message,  responseTime);
        }
        /// <summary>
        /// Root of the log tree. Each entry goes to
        /// LocalPath_Log\apiNameCreateFile\opName_log_yyyy-MM-dd.txt, so there is one file per
        /// operation name per day. Because the field is public and static, changing it redirects
        /// every later RecordApiLog call.
        /// </summary>
        public static string LocalPath_Log = @"D:\MESlog";

        //记录文件日志
        //参数为：API名称,接口文件名称,接口名称,物料条码,请求发送参数,请求发送时间,响应代码,响应信息,响应时间
        public static void RecordApiLog(string apiName, string apiNameCreateFile, string opName, string sfc, string requestContent, string requestTime, string responseCode, string responseMessage, string responseTime)
        {
            ///获取当前日期：年月日
            DateTime date = DateTime.Now;
            ///根据接口名创建文件夹
            // A full path, so that the folder and the file are mapped alike (Mono with MONO_IOMAP
            // maps a relative path for the file but not for the folder).
            string folderPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(LocalPath_Log, apiNameCreateFile));
            ///文件名称以接口名_log_年月日：xxx_log_2024-09-01.txt
            string fileName = $"{opName}_log_{date:yyyy-MM-dd}.txt";
            ///文件保存路径
            string filePath = System.IO.Path.Combine(folderPath, fileName);
            ///如果文件夹不存在则创建文件夹
            System.IO.Directory.CreateDirectory(folderPath);

            // Both strings are parsed back from the "yyyy-MM-dd HH:mm:ss.fff" text built by
            // cmdApi. For example, 10:00:00.120 and 10:00:01.345 give 1225 ms, logged as
            // "耗时：1225ms" and passed as "1225" to RecordApiContent.
            DateTime requestTimeD = DateTime.Parse(requestTime);
            DateTime responseTimeD = DateTime.Parse(responseTime);
            TimeSpan difference = responseTimeD - requestTimeD;
            string responsemsTime = $"耗时：{difference.TotalMilliseconds}ms";

            //初始化
            System.Text.StringBuilder logContent = new System.Text.StringBuilder();
            //如果文件存在，把logContent换行写入
            if (File.Exists(filePath))
            {
                // When the day's file already exists, a blank line is added first so the entries
                // are separated; the first entry of the day starts at the top of the file.
                logContent.AppendLine("");
            }
            //追加写入日志内容
            logContent.AppendLine($"{requestTime} 开始调用，sfc条码：{sfc}");
            // The whole request body is written as it is, including the template's indentation and
            // line breaks, so one entry spans many lines.
            logContent.AppendLine($"{requestTime} 开始调用，请求参数：{requestContent}");
            logContent.AppendLine($"{responseTime} 调用完成");
            logContent.AppendLine($"{responseTime} {responsemsTime}");
            logContent.AppendLine($"{responseTime} 返回代码:{responseCode}；返回信息:{responseMessage}");
            // A line of 50 dashes closes each entry. The text is then appended in UTF-8, and the
            // same values, with the duration in milliseconds as a string, are recorded through
            // RecordApiContent.
            logContent.AppendLine(new string('-', 50));
            //写入内容
            System.IO.File.AppendAllText(filePath, logContent.ToString(), System.Text.Encoding.UTF8);

            //插入数据库
            MisDataFunDll.MisDataFun.RecordApiContent(apiName, opName, sfc, requestTime, requestContent, responseTime, difference.TotalMilliseconds.ToString(), responseCode, responseMessage);
        }



        /// <summary>
        /// 批次校验
        /// </summary>
        public static void miCheckBOMInventory(string apiName, string opName, MiCheckBOMInventory miCheckBOMInventory, out string code, out string message)
        {
            // This text names the log subfolder under LocalPath_Log. Its colon is the full-width
            // character, which is allowed in Windows folder names, unlike ":".
            string apiNameCreateFile = "批次校验：miCheckBOMInventory";

            // Only one inventory/component pair can be sent, inside a single inventoryDataArray
            // element.
            string requestContent = @"
                 <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:mac=""http://machineintegration.ws.velnovan.com/"">
                   <soapenv:Header/>
                   <soapenv:Body>
                      <mac:miCheckBOMInventory>
                         <CheckBOMInventoryRequest>
                            <site>" + EscapeXml(miCheckBOMInventory.site) + @"</site>
                            <operation>" + EscapeXml(miCheckBOMInventory.operation) + @"</operation>
                            <operationRevision>" + EscapeXml(miCheckBOMInventory.operationRevision) + @"</operationRevision>
                            <resource>" + EscapeXml(miCheckBOMInventory.resource) + @"</resource>
                            <user>" + EscapeXml(miCheckBOMInventory.user) + @"</user>
                            <activity>" + EscapeXml(miCheckBOMInventory.activity) + @"</activity>
                            <sfc>" + EscapeXml(miCheckBOMInventory.sfc) + @"</sfc>
                            <modeCheckOperation>" + EscapeXml(miCheckBOMInventory.modeCheckOperation) + @"</modeCheckOperation>
                            <inventoryDataArray>
                               <inventory>" + EscapeXml(miCheckBOMInventory.inventory) + @"</inventory>
                               <component>" + EscapeXml(miCheckBOMInventory.component) + @"</component>
                            </inventoryDataArray>
                         </CheckBOMInventoryRequest>
                      </mac:miCheckBOMInventory>
                   </soapenv:Body>
                </soapenv:Envelope>
                ";
            // The request's sfc is the value written to the log.
            cmdApi(apiName, miCheckBOMInventory.sfc, requestContent, opName, apiNameCreateFile, out code, out message);
        }


        /// <summary>
        /// 产品信息查询过站
        /// </summary>
        public static void getSfcStatusAndOperation(string apiName, string opName, GetSfcStatusAndOperationParams getSfcStatusAndOperationParams, out string responseContent, out string code, out string message)
        {
            string apiNameCreateFile = "产品状态查询：getSfcStatusAndOperation";
            // Only site and barcode are sent; the reply is returned to the caller as raw XML for
            // its own parsing.
            string requestContent = @"
            <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:get=""http://GetSfcStatusAndOperation.ws.velnovan.com/"">
               <soapenv:Header/>
               <soapenv:Body>
                  <get:getSfcStatusAndOperation>
                     <!--Optional:-->
                     <getSfcStatusAndOperation>
                        <site>" + EscapeXml(getSfcStatusAndOperationParams.site) + @"</site>
                        <barcode>" + EscapeXml(getSfcStatusAndOperationParams.barcode) + @"</barcode>
                     </getSfcStatusAndOperation>
                  </get:getSfcStatusAndOperation>
               </soapenv:Body>
            </soapenv:Envelope>
            ";
            // barcode is written to the log's sfc column, and the raw reply comes back through
            // responseContent.
            cmdApi(apiName, getSfcStatusAndOperationParams.barcode, requestContent, opName, apiNameCreateFile, out responseContent, out code, out message);
        }



        /// <summary>
        /// 使用存储过程调用API日志表
        /// </summary>
        public static void cmdApi(string apiName, string sfc, string requestContent, string opName, string apiNameCreateFile, out string responseContent, out string code, out string message)
        {

            //获取当前时间（精确到毫秒格式：“yyyy-MM-dd HH:mm:ss.fff”）
            code = "9999999";
            message = "未知错误";
            // Starts empty and is set only after a reply has been read and parsed, so the caller
            // sees "" when the request is skipped or ends in a WebException.
            responseContent = "";
            // The two timestamps start equal and responseTime is refreshed only once a reply or
            // WebException arrives.
            string requestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            //查询API用户相关权限
            MisDataFunDll.MisDataFun.GetApiAuth(apiName, out string userName, out string password, out int timeOut, out string address, out code, out message);
            //请求报错直接返回，不执行后续工作
            if (code != "0")
            {
            }
            else
            {
                // Only runs when GetApiAuth returned code "0"; otherwise that lookup's code and
                // message are logged and returned.
                HttpWebRequest MesWebRequest = (HttpWebRequest)WebRequest.Create(address);
                MesWebRequest.Method = "POST";
                MesWebRequest.ContentType = "text/xml";
                MesWebRequest.Timeout = timeOut;//设定发送超时
                string credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                MesWebRequest.Headers.Add("Authorization", "Basic " + credentials);
                try
                {
                    ////写数据请求
                    byte[] sendContent = System.Text.Encoding.UTF8.GetBytes(requestContent);
                    // The byte count of the UTF-8 body, not the string length.
                    MesWebRequest.ContentLength = sendContent.Length;
                    using (Stream myStream = MesWebRequest.GetRequestStream())
                        myStream.Write(sendContent, 0, sendContent.Length);
                    using (HttpWebResponse webResponse = (HttpWebResponse)MesWebRequest.GetResponse())//响应正常
                    {
                        using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            string xmlContent = myStreamReader.ReadToEnd();
                            responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            XDocument document = XDocument.Parse(xmlContent);


                            // Same extraction as the other overloads: by local name, with the last
                            // match winning, and code staying "0" if the reply has no code
                            // element.
                            foreach (var child in document.Descendants())
                            {//循环解析返回字符串

                                if (child.Name.LocalName == "code") { code = child.Value; }
                                if (child.Name.LocalName == "message") { message = child.Value; }

                            }

                            // The full reply text is handed back unchanged, after code and message
                            // have been pulled from it.
                            responseContent = xmlContent;
                        }
                    }
                }
                catch (WebException ex)//异常响应
                {
                    responseTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    // An error status with a body yields the status enum name as code and the body
                    // as message. Without a response, the WebException status and text are used
                    // instead.
                    if (ex.Response != null)
                    {
                        using (HttpWebResponse webResponse = (HttpWebResponse)ex.Response)//异常响应错误
                        {
                            using (StreamReader myStreamReader = new StreamReader(webResponse.GetResponseStream()))
                            {
                                code = webResponse.StatusCode.ToString();
                                message = myStreamReader.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        code = ex.Status.ToString();
                        message = ex.Message;
                    }
                }
            }

            ///记录本地日志文件
            RecordApiLog(apiName, apiNameCreateFile, opName, sfc, requestContent, requestTime, code, message, responseTime);
        }
    }
}
