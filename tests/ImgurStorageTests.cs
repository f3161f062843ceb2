/*
 * Integration tests that run the storage against the in-memory Imgur server. The static
 * constructor starts that server on a free loopback port and publishes its address in
 * IMGUR_API_URL before any storage talks to the API. Each test writes the settings it needs
 * through the storage itself, then drives an upload, a sign-in or the settings control and checks
 * what the storage stored. The sign-in tests set BROWSER to the command that is to follow the
 * sign-in link.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudShot.Core.Types;
using ImgurApi;
using Newtonsoft.Json;
using Xunit;

namespace ImgurImageStorage.Tests
{
    // One class: the tests share the settings file and the sign-in port.
    public class ImgurStorageTests
    {
        private const string CURL = "curl -sL -o /dev/null";
        private static readonly string API_URL;
        private readonly ImgurStorage _storage = new ImgurStorage();

        static ImgurStorageTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            API_URL = new ImgurApiServer(port, "alice").Url;
            Environment.SetEnvironmentVariable("IMGUR_API_URL", API_URL);
        }

        [Fact]
        public void NewStorageHasNameAndLogo()
        {
            Assert.Equal("Imgur", _storage.Name);
            Assert.Equal(32, _storage.Logo.Width);
        }

        [Fact]
        public async Task AnonymousUpload()
        {
            var link = (await Upload(new ImgurSettings())).Link;
            Assert.Equal(new byte[] { 1, 2 }, await new HttpClient().GetByteArrayAsync(link));
            // With IsDirectLink false, the link is a page link of seven word characters under
            // imgur.com, not the server's image URL.
            Assert.Matches(@"^https://imgur.com/\w{7}$", (await Upload(new ImgurSettings { IsDirectLink = false })).Link);
        }

        [Fact]
        public async Task SignInUploadToAccountAndSignOut()
        {
            // With BROWSER set to true, nothing follows the link. The next request to the sign-in
            // port carries an error and no state, so SignIn fails with InvalidOperationException.
            var rejected = SignIn("true");
            await new HttpClient().GetAsync("http://localhost:56734/?error=access_denied");
            await Assert.ThrowsAsync<InvalidOperationException>(() => rejected);

            // curl follows the authorize redirect back to the local sign-in listener, which
            // completes the flow.
            await SignIn(CURL);
            var settings = _storage.GetSettings();
            Assert.Equal("alice", settings.UserName);
            // The stored settings must not show the user name as plain text.
            Assert.DoesNotContain("alice", JsonConvert.SerializeObject(settings));

            settings.IsAnonymous = false;
            // The stale token gets 403 from the server and forces one refresh, after which the
            // stored tokens hold a new access token and the old refresh token.
            settings.Tokens.AccessToken = "stale";
            Assert.StartsWith(API_URL, (await Upload(settings)).Link);
            var tokens = _storage.GetSettings().Tokens;
            Assert.True(tokens.AccessToken != "stale" && tokens.RefreshToken == settings.Tokens.RefreshToken);

            _storage.SignOut();
            AssertSignedOut();

            // The unknown refresh token gets 400 invalid_grant, so the upload ends in NetworkError
            // and the storage again holds neither tokens nor a user name.
            settings.Tokens.RefreshToken = "refused";
            Assert.Equal(SavingResultCode.NetworkError, (await Upload(settings)).Code);
            AssertSignedOut();
        }

        [Fact]
        public void SettingsControlFillsItselfAndSavesTheChoices()
        {
            _storage.SaveSettings(new ImgurSettings { IsAnonymous = false, IsDirectLink = false, UserName = "alice" });
            var control = (SettingsControl)_storage.CreateSettingsControl();
            control.LoadSettings();
            Assert.True(control._existingUserRadioButton.Checked && !control._directLinkCheckBox.Checked);
            Assert.Equal("alice", control._userNameLabel.Text);

            control._anonymousRadioButton.Checked = control._directLinkCheckBox.Checked = true;
            control.SaveSettings();
            Assert.True(_storage.GetSettings().IsAnonymous && _storage.GetSettings().IsDirectLink);
        }

        private Task<bool> SignIn(string browser)
        {
            Environment.SetEnvironmentVariable("BROWSER", browser);
            _storage.SaveSettings(new ImgurSettings());
            return _storage.SignIn();
        }

        private Task<StorageSaveResult> Upload(ImgurSettings settings)
        {
            _storage.SaveSettings(settings);
            return _storage.SaveImage(new byte[] { 1, 2 }, "shot.png");
        }

        private void AssertSignedOut()
        {
            // This passes only when both Tokens and UserName are null.
            Assert.Null(_storage.GetSettings().Tokens ?? (object)_storage.GetSettings().UserName);
        }
    }
}
