/*
 * Maps a token response's access and refresh tokens and their expiries, all kept as unparsed
 * strings. It also builds suffixed refresh token keys.
 */
using Newtonsoft.Json;

namespace MITEVEX.Models
{
    public class LoginToken
    {
        public const string AccessTokenKey = "access_token";
        public const string AccessTokenExpKey = "access_token_exp";
        public const string RefreshTokenKey = "refresh_token";
        public const string RefreshTokenExpKey = "refresh_token_exp";

        public LoginToken()
        {
        }

        [JsonProperty(PropertyName = AccessTokenKey )]
        public string AccessToken { get; set; }
        [JsonProperty(PropertyName = AccessTokenExpKey)]
        public string AccessTokenExp { get; set; }
        /// <summary>
        /// These literals match RefreshTokenKey and RefreshTokenExpKey, so changing a constant does
        /// not change these JSON names.
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty("refresh_token_exp")]
        public string RefreshTokenExp { get; set; }


        /// <summary>
        /// Joins the key and the suffix with an underscore, so suffix "abc" gives
        /// "refresh_token_abc".
        /// </summary>
        public static string GetRefreshTokenKey(string suffix)
        {
            return RefreshTokenKey + "_" + suffix;
        }
    }
}
