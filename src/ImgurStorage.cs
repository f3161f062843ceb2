/*
 * Uploads image bytes to Imgur, either anonymously with only a client ID or as a signed-in user
 * through OAuth. SaveImage first checks authorization, which may prompt the user and run SignIn.
 * SignIn opens the browser, waits on a local listener for the authorization code, exchanges it and
 * stores the account name. Token updates raised by TokenClient flow into OnUpdateTokens, which
 * saves them or signs out, so the settings object is the state that all these methods share.
 */
using System;
using System.Drawing;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using CloudShot.Core.Interfaces;
using CloudShot.Core.OAuth;
using CloudShot.Core.OAuth.Responses;
using CloudShot.Core.Utils;
using CloudShot.Core.Types;
using ImgurImageStorage.Imgur;

namespace ImgurImageStorage
{
    public class ImgurStorage : ImageStorage<ImgurSettings>
    {
        private const int LISTENING_PORT = 56734;
        private const string IMGUR_URL = "https://imgur.com/";

        private readonly TokenClient _tokenClient;

        public override Image Logo { get; }

        public ImgurStorage() : base(LocalResources.ImgurStorage_Name, LocalResources.ImgurStorage_Description)
        {
            Logo = new DpiResourcesManager(LocalResources.ResourceManager).GetImage(nameof(LocalResources.ImgurIcon));

            _tokenClient = new TokenClient("YOUR_IMGUR_CLIENT_ID", "YOUR_IMGUR_CLIENT_SECRET", $"{ImgurClient.ApiUrl}oauth2/authorize", $"{ImgurClient.ApiUrl}oauth2/token");
            // Every TokensUpdated event is routed to OnUpdateTokens, which writes the tokens into
            // settings or clears them on error.
            _tokenClient.TokensUpdated += OnUpdateTokens;
        }

        public override async Task<StorageSaveResult> SaveImage(byte[] data, string name)
        {
            // Only HttpRequestException and TaskCanceledException become NetworkError results; any
            // other exception reaches the caller.
            try
            {
                // False means the user declined to sign in, so the upload is reported as Cancelled
                // rather than as an error.
                if (!await ValidateAuthorization())
                    return new StorageSaveResult(SavingResultCode.Cancelled, LocalResources.UploadingCancelledByUser);
                
                var settings = GetSettings();

                ImgurClient client = null;
                try
                {
                    // In non-anonymous mode, ValidateAuthorization has just required a stored
                    // refresh token or a finished sign-in, so Tokens is expected to be set here.
                    client = settings.IsAnonymous ? new ImgurClient("YOUR_IMGUR_CLIENT_ID") : new ImgurClient(_tokenClient, settings.Tokens.AccessToken, settings.Tokens.RefreshToken);

                    var model = await client.UploadImageAsync(data, name);

                    var link = settings.IsDirectLink ? model.Link : $"{IMGUR_URL}{model.Id}";
                    return new StorageSaveResult(name, link);
                }
                finally
                {
                    // client stays null if its construction throws, hence the null-conditional
                    // dispose.
                    client?.Dispose();
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return new StorageSaveResult(SavingResultCode.NetworkError, ex);
            }
        }

        public override ISettingsControl CreateSettingsControl()
        {
            return new SettingsControl(this);
        }

        public async Task<bool> SignIn()
        {
            // The random state goes into both the authorization URL and WaitCodeResponse, so the
            // response can be matched to this request.
            var state = Base64Utils.GenerateRandomDataBase64Url(32);

            // The listener is started before the browser opens, so the redirect has somewhere to
            // arrive.
            var listener = new OAuthListener("/", LISTENING_PORT);
            listener.Start();

            string code;
            try
            {
                Sys.OpenInBrowser(_tokenClient.GetAuthorizationUrl(listener.RedirectUrl, state));

                code = await listener.WaitCodeResponse(state);
            }
            finally
            {
                // Stopping in finally frees the port even if opening the browser or waiting
                // throws; RedirectUrl is still read afterwards for the code exchange.
                listener.Stop();
            }

            // The exchange result is not kept here; the tokens are read back from settings below.
            await _tokenClient.GetAccessTokensAsync(code, listener.RedirectUrl);

            var settings = GetSettings();
            using (var client = new ImgurClient(_tokenClient, settings.Tokens.AccessToken, settings.Tokens.RefreshToken))
            {
                var account = await client.GetAccountInfoAsync();
                // Settings are reloaded after the await, so tokens that OnUpdateTokens saved
                // meanwhile are not overwritten by the older copy.
                settings = GetSettings();
                settings.UserName = account.Url;
                SaveSettings(settings);
            }

            return true;
        }

        public void SignOut()
        {
            var settings = GetSettings();
            settings.Tokens = null;
            settings.UserName = null;
            SaveSettings(settings);
        }

        private void OnUpdateTokens(TokenResponse tokens)
        {
            // A failed token response clears the tokens and user name, so the next non-anonymous
            // upload asks to sign in again.
            if (tokens.HasError)
            {
                SignOut();
            }
            else
            {
                // An empty refresh token in the response keeps the stored one; the expiry is the
                // local time now plus ExpiresInSeconds, so 3600 gives one hour ahead.
                var model = new OAuthTokens
                {
                    AccessToken = tokens.AccessToken,
                    RefreshToken = string.IsNullOrEmpty(tokens.RefreshToken) ? GetSettings().Tokens.RefreshToken : tokens.RefreshToken,
                    TokenExpirationDate = DateTime.Now.AddSeconds(tokens.ExpiresInSeconds)
                };

                var settings = GetSettings();
                settings.Tokens = model;
                SaveSettings(settings);
            }
        }

        private async Task<bool> ValidateAuthorization()
        {
            var settings = GetSettings();

            // Anonymous uploads need no tokens, so no prompt is shown.
            if (settings.IsAnonymous)
            {
                return true;
            }

            // Without a refresh token, a Yes/No prompt decides: No returns false, and Yes runs
            // SignIn.
            if (settings.Tokens?.RefreshToken == null)
            {
                var result = MessageBox.Show(LocalResources.AuthorizationQuestion, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (result != DialogResult.Yes)
                    return false;
                return await SignIn();
            }

            return true;
        }
    }
}
