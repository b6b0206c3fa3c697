using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.SelfHost;

namespace MisDataSaveDate
{
    /// <summary>
    /// Opens the self-hosted Web API from the constructor, so constructing an InitServer blocks
    /// until the host is open.
    /// </summary>
    public class InitServer
    {
        HttpSelfHostConfiguration config = null;
        HttpSelfHostServer server = null;

        public InitServer(string Url_WebApi)
        {
            Init(Url_WebApi);
        }

        public void Init(string url)
        {
            config = new HttpSelfHostConfiguration(url);
            // 104857600 = 100 × 1024 × 1024 bytes, the largest request body accepted.
            config.MaxReceivedMessageSize = 104857600;
            // Each request the host waits for holds a pool thread under Mono; the default (100 per CPU)
            // would take the threads the stations' work needs.
            config.MaxConcurrentRequests = 8;

            // Allows any origin, header and method. CorsPreflightHandler below adds the same
            // headers by hand.
            config.EnableCors(new EnableCorsAttribute("*", "*", "*"));
            config.MessageHandlers.Add(new CorsPreflightHandler());

            // 配置 Web API 路由
            config.MapHttpAttributeRoutes();

            // This conventional route sits beside the attribute routes that the controllers use.
            config.Routes.MapHttpRoute(
            name: "API Default",
            routeTemplate: "api/{controller}/{action}/{id}",
            defaults: new { id = RouteParameter.Optional });

            //在服务启动之前，确保配置路由规则
            server = new HttpSelfHostServer(config);
            try
            {
                // Wait() wraps any open failure in an AggregateException. That is the type the
                // filter below matches.
                server.OpenAsync().Wait();
            }
            catch (AggregateException ex) when (ex.InnerException is NullReferenceException)
            {
                // Mono's channel listener hands back its CurrentAsyncResult, which the accept clears
                // when it ends: when the first accept ends on its pool thread before that read, the
                // self-host gets null and faults the open, while the accept's callback goes on and
                // opens the channel, so the host serves.
            }
        }

        public class CorsPreflightHandler : DelegatingHandler
        {
            /// <summary>
            /// OPTIONS requests are answered with 200 here and never reach a controller.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // CORS预检请求
                if (request.Method == HttpMethod.Options)
                {
                    var optionsResponse = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                    AddCorsHeaders(optionsResponse);

                    return Task.FromResult(optionsResponse);
                }

                // 处理实际请求
                return base.SendAsync(request, cancellationToken)
                    .ContinueWith(t =>
                    {
                        // If the pipeline faulted, t.Result rethrows the fault as an
                        // AggregateException.
                        var response = t.Result;
                        AddCorsHeaders(response);
                        return response;
                    }, cancellationToken);
            }

            /// <summary>
            /// The Contains checks avoid adding a second value when the CORS attribute has already
            /// set a header.
            /// </summary>
            private static void AddCorsHeaders(System.Net.Http.HttpResponseMessage resp)
            {
                // 动态添加CORS头部
                if (!resp.Headers.Contains("Access-Control-Allow-Origin"))
                {
                    resp.Headers.Add("Access-Control-Allow-Origin", "*");
                }

                if (!resp.Headers.Contains("Access-Control-Allow-Methods"))
                {
                    resp.Headers.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                }

                if (!resp.Headers.Contains("Access-Control-Allow-Headers"))
                {
                    resp.Headers.Add("Access-Control-Allow-Headers",
                        "Content-Type, Authorization, X-Requested-With");
                }
                if (!resp.Headers.Contains("Access-Control-Allow-Credentials"))
                {
                    resp.Headers.Add("Access-Control-Allow-Credentials", "true");
                }
            }
        }

        /// <summary>
        /// 输出返回结果格式化json
        /// </summary>
        public class JsonContentNegotiator : IContentNegotiator
        {
            private readonly JsonMediaTypeFormatter _jsonFormatter;

            public JsonContentNegotiator(JsonMediaTypeFormatter formatter)
            {
                _jsonFormatter = formatter;
            }

            /// <summary>
            /// Ignores the request and the offered formatters and always picks JSON.
            /// </summary>
            public ContentNegotiationResult Negotiate(Type type, HttpRequestMessage request, System.Collections.Generic.IEnumerable<MediaTypeFormatter> formatters)
            {
                return new ContentNegotiationResult(_jsonFormatter, new System.Net.Http.Headers.MediaTypeHeaderValue("application/json"));
            }
        }

    }
}
