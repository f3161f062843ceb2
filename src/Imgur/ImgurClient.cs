/*
 * Calls the Imgur REST API over one HttpClient and returns the "data" object of each JSON reply,
 * mapped onto a small model class. A client built from a client id sends Client-ID requests. A
 * client built from a token client and tokens sends Bearer requests. When one of those requests
 * comes back 401 or 403, the client refreshes the access token once, swaps the default header and
 * sends a freshly built request.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CloudShot.Core.OAuth;
using Newtonsoft.Json.Linq;

namespace ImgurImageStorage.Imgur
{
    public class ImgurClient : IDisposable
    {
        private readonly HttpClient _httpClient = new HttpClient { BaseAddress = new Uri(ApiUrl) };
        private readonly TokenClient _tokenClient;
        private readonly string _refreshToken;

        /// <summary>
        /// This is read on every access, but the HttpClient takes it only once, when the client is
        /// built, so changing the variable later affects only clients built after the change.
        /// </summary>
        public static string ApiUrl => Environment.GetEnvironmentVariable("IMGUR_API_URL") ?? "https://api.imgur.com/";

        public ImgurClient(string clientId)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Client-ID", clientId);
        }

        /// <summary>
        /// The refresh token is fixed for the life of the client, so every refresh from this
        /// instance sends this same value.
        /// </summary>
        public ImgurClient(TokenClient tokenClient, string accessToken, string refreshToken)
        {
            _tokenClient = tokenClient;
            _refreshToken = refreshToken;
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        public Task<ImageModel> UploadImageAsync(byte[] data, string name)
        {
            // The request comes from a factory because an HttpRequestMessage cannot be sent twice,
            // and the retry in SendAsync needs a new message with new content.
            return SendAsync<ImageModel>(() => new HttpRequestMessage(HttpMethod.Post, "3/image")
            {
                Content = new MultipartFormDataContent { { new ByteArrayContent(data), "image", name }, { new StringContent("file"), "type" }, { new StringContent(name), "name" } }
            });
        }

        public Task<AccountModel> GetAccountInfoAsync()
        {
            return SendAsync<AccountModel>(() => new HttpRequestMessage(HttpMethod.Get, "3/account/me"));
        }

        private async Task<T> SendAsync<T>(Func<HttpRequestMessage> createRequest)
        {
            var response = await _httpClient.SendAsync(createRequest());
            // Only a token-built client retries, and only on 401 or 403. If the refresh returns no
            // access token, the first response is kept and EnsureSuccessStatusCode throws on its
            // status.
            if (_tokenClient != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
            {
                var tokens = await _tokenClient.RefreshTokensAsync(_refreshToken);
                if (tokens.AccessToken != null)
                {
                    // Changing the default header makes every later call from this client carry
                    // the new token.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokens.AccessToken);
                    response.Dispose();
                    response = await _httpClient.SendAsync(createRequest());
                }
            }

            using (response)
            {
                response.EnsureSuccessStatusCode();
                // Json.NET matches the member names to properties regardless of case, so
                // {"data":{"id":"abc1234","link":"…"}} gives an ImageModel with Id "abc1234" and
                // that link.
                return JObject.Parse(await response.Content.ReadAsStringAsync())["data"].ToObject<T>();
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }

    public class ImageModel
    {
        public string Id { get; set; }
        public string Link { get; set; }
    }

    public class AccountModel
    {
        public string Url { get; set; }
    }
}
