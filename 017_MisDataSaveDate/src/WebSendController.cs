/*
 * Exposes six POST routes. Each passes the full request URI and the JSON object body to the
 * WebSendServer method of the same name, then returns that method's string as a UTF-8
 * application/json response. The HTTP status stays at the HttpResponseMessage default of 200 OK
 * whatever the string says. Paths come from the Route attributes, so callers use the attribute
 * names and not the method names.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;


namespace MisDataSaveDate
{
    public class WebSendController : ApiController
    {
        //1、客户端路由编写 /api/***/***  ==> apiController类型名称/action方法名称
        //2、前台发送路由请求地址 发送的URI 
        //ip: + 路由端口 + apiController（ipcontroller） + http路由 （ReceivePrintTask）
        //路由1，2映射到项目中对应的Action方法
        private readonly string headUrl = "WebSend/";

        #region 【IPC==>MIS】 批量匹配方式失败重做
        /// <summary>
        /// 批量匹配方式失败重做
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ApiFailRetry")]
        public HttpResponseMessage ReceiveMomPlanData([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // The route is ApiFailRetry while the action is named ReceiveMomPlanData; the route
            // attribute alone decides the path callers post to.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.ApiFailRetry(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion

        #region 【MIS==>MIS】 首件NG上传
        /// <summary>
        /// 首件NG上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("FirstProductUpLoad")]
        public HttpResponseMessage FirstProductUpLoad([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // Request.RequestUri holds the scheme, host, port, path and any query string, and that
            // whole text is what WebSendServer receives as url.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.FirstProductUpLoad(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion

        #region 【MIS==>MAF】 图片上传共享
        /// <summary>
        /// 图片上传共享
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("UploadImageToShare")]
        public HttpResponseMessage UploadImageToShare([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // This action passes jobj on without checking it, so a null body reaches
            // WebSendServer.UploadImageToShare as null.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.UploadImageToShare(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion

        #region 【MIS==>MOM】 读取SFC状态和工序
        /// <summary>
        /// 读取SFC状态和工序
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSfcStatusAndOperation")]
        public HttpResponseMessage GetSfcStatusAndOperation([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // The returned string is wrapped as it stands, with no parsing here, so its JSON shape
            // is whatever WebSendServer.GetSfcStatusAndOperation produces.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.GetSfcStatusAndOperation(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion

        #region 【MIS==>MOM】 触发设备报警功能
        /// <summary>
        /// 触发设备报警功能
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("TriggerDeviceAlarm")]
        public HttpResponseMessage TriggerDeviceAlarm([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // Content is built with an explicit UTF-8 encoding, so Chinese text in the returned
            // string reaches the caller intact with the application/json media type.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.TriggerDeviceAlarm(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion

        #region 【MAF==>MIS】 上传客户端的tag
        /// <summary>
        /// 上传客户端的tag
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetClientTagValue")]
        public HttpResponseMessage GetClientTagValue([FromBody] JObject jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // Like the other actions, this one does its work synchronously on the request thread
            // until WebSendServer.GetClientTagValue returns.
            return new HttpResponseMessage
            {
                Content = new StringContent(WebSendServer.GetClientTagValue(url, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        #endregion


    }
}
