// Stands in for the host program's core library: the OAuth 2.0 authorization code flow with a local
// redirect listener.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CloudShot.Core.OAuth.Responses;
using Newtonsoft.Json;

namespace CloudShot.Core.OAuth
{
    public class OAuthTokens
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime TokenExpirationDate { get; set; }
    }

    public class TokenClient
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _authorizeUrl;
        private readonly string _tokenUrl;

        public event Action<TokenResponse> TokensUpdated;

        public TokenClient(string clientId, string clientSecret, string authorizeUrl, string tokenUrl)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _authorizeUrl = authorizeUrl;
            _tokenUrl = tokenUrl;
        }

        public string GetAuthorizationUrl(string redirectUrl, string state)
        {
            return $"{_authorizeUrl}?client_id={Uri.EscapeDataString(_clientId)}&response_type=code&redirect_uri={Uri.EscapeDataString(redirectUrl)}&state={Uri.EscapeDataString(state)}";
        }

        public Task<TokenResponse> GetAccessTokensAsync(string code, string redirectUrl)
        {
            return RequestTokensAsync(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirectUrl });
        }

        public Task<TokenResponse> RefreshTokensAsync(string refreshToken)
        {
            return RequestTokensAsync(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken });
        }

        private async Task<TokenResponse> RequestTokensAsync(Dictionary<string, string> form)
        {
            form["client_id"] = _clientId;
            form["client_secret"] = _clientSecret;
            using (var client = new HttpClient())
            using (var response = await client.PostAsync(_tokenUrl, new FormUrlEncodedContent(form)))
            {
                var tokens = JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync());
                TokensUpdated?.Invoke(tokens);
                return tokens;
            }
        }
    }

    public class OAuthListener
    {
        private readonly HttpListener _listener = new HttpListener();

        public string RedirectUrl { get; }

        public OAuthListener(string path, int port)
        {
            RedirectUrl = $"http://localhost:{port}{path}";
            _listener.Prefixes.Add(RedirectUrl);
        }

        public void Start()
        {
            _listener.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public async Task<string> WaitCodeResponse(string state)
        {
            var context = await _listener.GetContextAsync();
            var query = context.Request.QueryString;
            var code = query["state"] == state ? query["code"] : null;
            var page = code != null ? "Signed in. You may close this page." : $"Sign-in failed: {query["error"] ?? "the redirect does not belong to this sign-in"}.";
            var body = Encoding.UTF8.GetBytes(page);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            if (code == null)
                throw new InvalidOperationException(page);
            return code;
        }
    }
}

namespace CloudShot.Core.OAuth.Responses
{
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresInSeconds { get; set; }

        [JsonProperty("error")]
        private string Error { get; set; }

        public bool HasError => Error != null;
    }
}
