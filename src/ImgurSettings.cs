/*
 * Holds Imgur upload options: OAuth tokens, anonymous and direct-link flags that default to true,
 * and a user name written through SecureJsonConverter.
 */
using CloudShot.Core.Converters.Json;
using CloudShot.Core.OAuth;
using Newtonsoft.Json;

namespace ImgurImageStorage
{
    public class ImgurSettings
    {
        public OAuthTokens Tokens { get; set; }
        public bool IsAnonymous { get; set; } = true;
        public bool IsDirectLink { get; set; } = true;

        [JsonConverter(typeof(SecureJsonConverter))]
        public string UserName { get; set; }
    }
}
