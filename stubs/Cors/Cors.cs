// Stand-in for Microsoft.AspNet.WebApi.Cors (not served): only the members InitServer calls.
// InitServer does `config.EnableCors(new EnableCorsAttribute("*", "*", "*"))`. As in the real package,
// the attribute is in System.Web.Http.Cors and the extension in System.Web.Http (class
// CorsHttpConfigurationExtensions, so it cannot clash with WebApi.Core's HttpConfigurationExtensions).
// Behaviour: a DelegatingHandler adds Access-Control-Allow-Origin/-Methods/-Headers to every
// response and answers an OPTIONS preflight itself with 200.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        /// <param name="origins">"*" or a comma-separated list of origins.</param>
        /// <param name="headers">"*" or a comma-separated list of request headers.</param>
        /// <param name="methods">"*" or a comma-separated list of HTTP methods.</param>
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public IList<string> Origins { get; }
        public IList<string> Headers { get; }
        public IList<string> Methods { get; }

        static IList<string> Split(string value) =>
            (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    internal sealed class CorsMessageHandler : DelegatingHandler
    {
        readonly EnableCorsAttribute policy;

        public CorsMessageHandler(EnableCorsAttribute policy) { this.policy = policy; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = request.Method == HttpMethod.Options
                ? new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = request }   // preflight
                : await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            AddHeaders(request, response);
            return response;
        }

        void AddHeaders(HttpRequestMessage request, HttpResponseMessage response)
        {
            string origin = First(request, "Origin");
            string allowOrigin = policy.Origins.Contains("*") ? "*"
                : origin != null && policy.Origins.Contains(origin, StringComparer.OrdinalIgnoreCase) ? origin : null;
            if (allowOrigin == null) return;   // origin not allowed: no CORS headers
            Add(response, "Access-Control-Allow-Origin", allowOrigin);
            if (allowOrigin != "*") Add(response, "Vary", "Origin");
            Add(response, "Access-Control-Allow-Methods", Value(policy.Methods, First(request, "Access-Control-Request-Method")));
            Add(response, "Access-Control-Allow-Headers", Value(policy.Headers, First(request, "Access-Control-Request-Headers")));
        }

        // "*" answers a preflight with what it asked for; otherwise the configured list.
        static string Value(IList<string> allowed, string requested) =>
            allowed.Contains("*") ? (string.IsNullOrEmpty(requested) ? "*" : requested) : string.Join(", ", allowed);

        static string First(HttpRequestMessage request, string name) =>
            request.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;

        static void Add(HttpResponseMessage response, string name, string value)
        {
            if (!response.Headers.Contains(name)) response.Headers.TryAddWithoutValidation(name, value);
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicy)
        {
            if (httpConfiguration == null) throw new ArgumentNullException(nameof(httpConfiguration));
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicy ?? new EnableCorsAttribute("*", "*", "*")));
        }
    }
}
