using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Text.Json.Nodes;
using ObleTor.Clients.Windows.Cli;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// A refusal from the server: its status (one of the login statuses or an action result
    /// code) and message.
    /// </summary>
    internal class ServerException : Exception
    {
        public ServerException(string status, string message, int httpStatus) : base(message)
        {
            Status = status;
            HttpStatus = httpStatus;
        }

        public string Status { get; private set; }
        public int HttpStatus { get; private set; }
    }

    /// <summary>
    /// The connection to one server: JSON requests over HTTP(S) with the session token, at most
    /// MaximumHttpConnections at a time. Https certificates go through the CertificateValidator.
    /// </summary>
    internal class ServerConnection : IDisposable
    {
        private readonly HttpClient http;
        private readonly CertificateValidator validator;

        public ServerConnection(ApplicationWindows application, Uri address)
        {
            Application = application;
            Address = address;
            validator = new CertificateValidator(this);
            var handler = new SocketsHttpHandler { MaxConnectionsPerServer = NativeModule.GetMaximumHttpConnections() };
            handler.SslOptions.RemoteCertificateValidationCallback = validator.Validate;
            http = new HttpClient(handler) { BaseAddress = address, Timeout = TimeSpan.FromSeconds(30) };
        }

        public ApplicationWindows Application { get; private set; }
        public Uri Address { get; private set; }
        public string Token { get; set; }

        /// <summary>
        /// Sends a request with a JSON body and returns the JSON answer (null when empty).
        /// </summary>
        public JsonNode Call(HttpMethod method, string path, JsonNode body = null)
        {
            using (var response = Send(() => new HttpRequestMessage(method, path)
            {
                Content = body == null ? null : new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")
            }))
            {
                var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return text.Length == 0 ? null : JsonNode.Parse(text);
            }
        }

        /// <summary>
        /// Sends a request whose body is made by createRequest (made again when the request is
        /// retried), and returns the response of a success; the caller disposes it.
        /// </summary>
        public HttpResponseMessage Send(Func<HttpRequestMessage> createRequest)
        {
            for (int attempt = 0; ; attempt++)
            {
                var request = createRequest();
                if (Token != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                HttpResponseMessage response;
                try
                {
                    global::LogContent.Log("http", VALDENIX.Channel.EMessageLevel.Trace, "{0} {1}", request.Method, new Uri(Address, request.RequestUri));
                    response = http.Send(request, HttpCompletionOption.ResponseHeadersRead);
                }
                catch (Exception e) when (e is HttpRequestException || e.InnerException is TimeoutException)
                {
                    // A certificate the user has not seen yet is put to the user once, and the
                    // request tried again when it is accepted.
                    if (attempt == 0 && e.InnerException is AuthenticationException && validator.AskUser())
                        continue;
                    if (e.InnerException is AuthenticationException)
                        throw;
                    global::LogContent.Log("http", VALDENIX.Channel.EMessageLevel.Warning, "{0} unreachable: {1}", Address, e.Message);
                    if (Application.Connection == this)
                        Application.OnServerUnreachable();
                    // A server that does not answer in time is as unreachable as one that refuses.
                    if (e.InnerException is TimeoutException)
                        throw new HttpRequestException(e.Message, e);
                    throw;
                }
                CheckPolicyVersion(response);
                if (response.IsSuccessStatusCode)
                    return response;
                using (response)
                {
                    var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    JsonNode error = null;
                    try
                    {
                        error = text.Length == 0 ? null : JsonNode.Parse(text);
                    }
                    catch (System.Text.Json.JsonException)
                    {
                    }
                    var status = error == null ? "ERROR" : (string)error["status"] ?? "ERROR";
                    var message = error == null ? response.ReasonPhrase : (string)error["message"];
                    throw new ServerException(status, message, (int)response.StatusCode);
                }
            }
        }

        public Stream GetStream(string path)
        {
            var response = Send(() => new HttpRequestMessage(HttpMethod.Get, path));
            return response.Content.ReadAsStream();
        }

        /// <summary>
        /// Each answer names the version of the server's policy; a new version means the policy
        /// changed.
        /// </summary>
        private void CheckPolicyVersion(HttpResponseMessage response)
        {
            System.Collections.Generic.IEnumerable<string> values;
            if (Application.Connection != this || Application.Policy.IsReloading || Application.Policy.Version == null
                || !response.Headers.TryGetValues("X-Policy-Version", out values))
                return;
            foreach (var value in values)
            {
                if (value != Application.Policy.Version)
                    Application.EventBus.Raise("securityPolicyChanged");
            }
        }

        public void Dispose()
        {
            http.Dispose();
        }
    }
}
