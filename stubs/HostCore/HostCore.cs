// Stands in for the host program's core library: only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CloudShot.Core.OAuth.Responses;
using CloudShot.Core.Types;
using Newtonsoft.Json;

namespace CloudShot.Core.Interfaces
{
    public abstract class ImageStorage<TSettings> where TSettings : new()
    {
        public string Name { get; }
        public string Description { get; }
        public abstract Image Logo { get; }

        private string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HostCore", $"{Name}.json");

        protected ImageStorage(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public abstract Task<StorageSaveResult> SaveImage(byte[] data, string name);

        public abstract ISettingsControl CreateSettingsControl();

        public TSettings GetSettings()
        {
            return File.Exists(SettingsPath) ? JsonConvert.DeserializeObject<TSettings>(File.ReadAllText(SettingsPath)) : new TSettings();
        }

        public void SaveSettings(TSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));
        }
    }

    public interface ISettingsControl
    {
        void LoadSettings();
        void SaveSettings();
    }
}

namespace CloudShot.Core.Types
{
    public enum SavingResultCode
    {
        Success,
        Cancelled,
        NetworkError
    }

    public class StorageSaveResult
    {
        public SavingResultCode Code { get; }
        public string Link { get; }
        public string Message { get; }

        public StorageSaveResult(string name, string link)
        {
            Link = link;
        }

        public StorageSaveResult(SavingResultCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public StorageSaveResult(SavingResultCode code, Exception exception) : this(code, exception.Message)
        {
        }
    }
}

namespace CloudShot.Core.Utils
{
    public class DpiResourcesManager
    {
        private readonly ResourceManager _resourceManager;

        public DpiResourcesManager(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public Image GetImage(string name)
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpi = graphics.DpiX;
                return (Image)_resourceManager.GetObject(name + (dpi >= 192 ? "_192" : dpi >= 144 ? "_144" : dpi >= 120 ? "_120" : ""));
            }
        }
    }

    public static class Base64Utils
    {
        public static string GenerateRandomDataBase64Url(int byteCount)
        {
            var data = new byte[byteCount];
            new RNGCryptoServiceProvider().GetBytes(data);
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public static class Sys
    {
        public static void OpenInBrowser(string url)
        {
            Process.Start("xdg-open", url);
        }
    }
}

namespace CloudShot.Core.Converters.Json
{
    public class SecureJsonConverter : JsonConverter<string>
    {
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser)));
        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = (string)reader.Value;
            return text == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
        }
    }
}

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
            var page = code != null ? "Signed in." : "Sign-in failed.";
            context.Response.Close(Encoding.UTF8.GetBytes(page), false);
            return code ?? throw new InvalidOperationException(page);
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
