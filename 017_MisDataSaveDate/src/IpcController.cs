/*
 * Exposes three POST routes, OnlineCheckData, OnlineCheckDataCount and ReceivePrintTask. Each
 * hands the body to the matching Analysis_MOM_Msg handler and wraps the returned JSON string as a
 * UTF-8 application/json response. The HTTP status stays at the HttpResponseMessage default of 200
 * OK, so callers read success or failure from the Code field in the body.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;


namespace MisDataSaveDate
{
    public class IpcController : ApiController
    {
        //1、客户端路由编写 /api/***/***  ==> apiController类型名称/action方法名称
        //2、前台发送路由请求地址 发送的URI 
        //ip: + 路由端口 + apiController（ipcontroller） + http路由 （ReceivePrintTask）
        //路由1，2映射到项目中对应的Action方法
        private readonly string headUrl = "Project/";
        /// <summary>
        /// test1
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OnlineCheckData")]
        public HttpResponseMessage ReceiveMomPlanData([FromBody] JToken jobj)
        {
            //路由地址
            string url = Request.RequestUri.ToString();
            // Takes a JToken rather than a JObject, so a single object or an array of items can be
            // posted. The full request URI is logged as the interface address.
            return new HttpResponseMessage
            {
                Content = new StringContent(Analysis_MOM_Msg.OnlineCheckData(url, jobj.ToString()), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        /// <summary>
        /// test2
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("OnlineCheckDataCount")]
        public HttpResponseMessage OnlineCheckDataCount([FromBody] JObject jobj)
        {
            // The logged address is "Project/" plus this method's name, giving
            // "Project/OnlineCheckDataCount", so renaming the method changes what is logged.
            return new HttpResponseMessage
            {
                Content = new StringContent(Analysis_MOM_Msg.OnlineCheckDataCount(headUrl + System.Reflection.MethodBase.GetCurrentMethod().Name, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }
        /// <summary>
        /// test3
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ReceivePrintTask")]
        public HttpResponseMessage ReceivePrintTask([FromBody] JObject jobj)
        {
            // Builds its log address the same way, so it logs "Project/ReceivePrintTask".
            return new HttpResponseMessage
            {
                Content = new StringContent(Analysis_MOM_Msg.ReceivePrintTask(headUrl + System.Reflection.MethodBase.GetCurrentMethod().Name, jobj), System.Text.Encoding.GetEncoding("UTF-8"), "application/json")
            };
        }


    }
}
