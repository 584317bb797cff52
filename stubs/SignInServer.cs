// Plain stand-in for the sign-in server, for the tests: the real service is not rebuilt. It
// listens on 127.0.0.1 at the port its caller gives and answers a login post 200 for an id and
// password among the caller's accounts, 401 for any other.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class SignInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _accounts;

        public SignInServer(int port, IDictionary<string, string> accounts)
        {
            _accounts = accounts;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    JObject login = JObject.Parse(reader.ReadToEnd());
                    bool known = _accounts.TryGetValue((string)login["id"] ?? "", out string password)
                                 && password == (string)login["password"];
                    context.Response.StatusCode = context.Request.Url.AbsolutePath != "/api/login" ? 404 : known ? 200 : 401;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
