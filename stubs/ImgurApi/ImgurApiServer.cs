// Stands in for Imgur's service: OAuth, image upload and download, one user's account, all in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ImgurApi
{
    public class ImgurApiServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _userName;
        private readonly HashSet<string> _codes = new HashSet<string>();
        private readonly Dictionary<string, string> _accessTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _images = new Dictionary<string, byte[]>();

        public string Url { get; }

        public ImgurApiServer(int port, string userName)
        {
            Url = $"http://localhost:{port}/";
            _userName = userName;
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private static void Main(string[] args)
        {
            new ImgurApiServer(int.Parse(args[0]), args[1]);
            Task.Delay(-1).Wait();
        }

        private async Task ServeAsync()
        {
            while (true)
                await HandleAsync(await _listener.GetContextAsync());
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var route = $"{request.HttpMethod} {request.Url.AbsolutePath}";
            var body = new StreamContent(request.InputStream) { Headers = { ContentType = MediaTypeHeaderValue.Parse(request.ContentType ?? "text/plain") } };
            var authorization = request.Headers["Authorization"] ?? "";
            var signedIn = authorization.StartsWith("Bearer ") && _accessTokens.ContainsValue(authorization.Substring(7));
            // This stub issues a code and redirects at once, with no sign-in page, and ignores
            // client_id. Imgur first asks the user to sign in and allow the app.
            if (route == "GET /oauth2/authorize")
            {
                var code = NewId();
                _codes.Add(code);
                response.Redirect($"{request.QueryString["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(request.QueryString["state"])}");
                Reply(response, 302, new byte[0]);
            }
            else if (route == "POST /oauth2/token")
            {
                var form = await body.ReadAsFormDataAsync();
                var refreshToken = form["grant_type"] == "authorization_code" && _codes.Remove(form["code"] ?? "") ? NewId() : null;
                // The client_id and client_secret in the form are not checked here, unlike Imgur.
                if (refreshToken != null || form["grant_type"] == "refresh_token" && _accessTokens.ContainsKey(form["refresh_token"] ?? ""))
                {
                    var accessToken = _accessTokens[refreshToken ?? form["refresh_token"]] = NewId();
                    Reply(response, 200, new { access_token = accessToken, expires_in = 3600, refresh_token = refreshToken });
                }
                else
                    Reply(response, 400, new { error = "invalid_grant" });
            }
            else if (route == "POST /3/image" && (signedIn || authorization.StartsWith("Client-ID ")))
            {
                // This stub accepts any Client-ID value, unlike Imgur, which rejects an
                // unregistered one. The returned link also points at this server rather than at
                // Imgur's image host.
                var parts = (await body.ReadAsMultipartAsync()).Contents;
                var id = NewId().Substring(0, 7);
                _images[$"/{id}.png"] = await parts.First(part => part.Headers.ContentDisposition.Name.Trim('"') == "image").ReadAsByteArrayAsync();
                Reply(response, 200, new { data = new { id, link = $"{Url}{id}.png" } });
            }
            else if (route == "GET /3/account/me" && signedIn)
                Reply(response, 200, new { data = new { url = _userName } });
            else if (_images.TryGetValue(request.Url.AbsolutePath, out var image))
                Reply(response, 200, image);
            else
                Reply(response, 403, new byte[0]);
        }

        private static void Reply(HttpListenerResponse response, int status, object answer)
        {
            response.StatusCode = status;
            response.Close(answer as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)), false);
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
