/*
 * Chooses the server address and the barcode-scanner licence key for the running build. SERVER_URL
 * is recomputed on every read. A non-empty MITEVEX_SERVER_URL process variable wins; otherwise
 * AppResources.ENVIRONMENT is matched in turn against the DEV1 to DEV5, TEST and PRE_PROD names
 * and mapped to the address in the matching nested class. SCANDIT_LICENSE_KEY likewise picks a key
 * from Device.RuntimePlatform on each read. Each nested per-environment class holds a single const
 * address.
 */
using Xamarin.Forms;

namespace MITEVEX.Constants
{
    public static class EnvironmentConstants
    {
        public const string DEV1 = "DEV1";
        public const string DEV2 = "DEV2";
        public const string DEV3 = "DEV3";
        public const string DEV4 = "DEV4";
        public const string DEV5 = "DEV5";
        public const string TEST = "TEST";
        public const string PRE_PROD = "PRE_PROD";
        public const string PROD = "PROD";
        public const string SCANDIT_LICENCE_KEY_IOS = "YOUR_SCANDIT_LICENSE_KEY_IOS";
        public const string SCANDIT_LICENSE_KEY_ANDROID = "YOUR_SCANDIT_LICENSE_KEY_ANDROID";

        public static string SERVER_URL
        {
            get
            {
                // MITEVEX_SERVER_URL, when set, names the server instead of the environment.
                if (System.Environment.GetEnvironmentVariable("MITEVEX_SERVER_URL") is string serverUrl && serverUrl != "")
                {
                    return serverUrl;
                }
                // string.Equals here is ordinal and case-sensitive, so an ENVIRONMENT of 'dev1'
                // matches none of the branches and ends in the production address.
                if (AppResources.ENVIRONMENT.Equals(DEV1))
                {
                    return Dev1Constants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(DEV2))
                {
                    return Dev2Constants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(DEV3))
                {
                    return Dev3Constants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(DEV4))
                {
                    return Dev4Constants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(DEV5))
                {
                    return Dev5Constants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(TEST))
                {
                    return TestConstants.SERVER_URL;
                }
                else if (AppResources.ENVIRONMENT.Equals(PRE_PROD))
                {
                    return PreProdConstants.SERVER_URL;
                }
                else
                {
                    // Any value not named above, PROD included, reaches this branch; for example
                    // 'STAGING' resolves to ProdConstants.SERVER_URL.
                    return ProdConstants.SERVER_URL;
                }
            }
        }

        public static string SCANDIT_LICENSE_KEY
        {
            get
            {
                // Only the exact string 'iOS' selects the iOS key; Android and every other
                // platform value get the Android key.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    return SCANDIT_LICENCE_KEY_IOS;
                }
                else
                {
                    return SCANDIT_LICENSE_KEY_ANDROID;
                }
            }
        }


        /// <summary>
        /// There is one holder class per environment. SERVER_URL above must gain a new branch for
        /// any new environment, because nothing looks these classes up by name.
        /// </summary>
        public static class Dev1Constants
        {
            public const string SERVER_URL = "http://192.168.248.136:3000";
        }

        public static class Dev2Constants
        {
            public const string SERVER_URL = "http://192.168.247.212:3000";
        }

        public static class Dev3Constants
        {
            public const string SERVER_URL = "http://192.168.1.10:3000";
        }

        public static class Dev4Constants
        {
            public const string SERVER_URL = "http://192.168.248.132:3000";
        }

        public static class Dev5Constants
        {
            public const string SERVER_URL = "http://192.168.247.213:3000";
        }

        public static class PreProdConstants
        {
            public const string SERVER_URL = "https://203.0.113.10";
        }

        public static class ProdConstants
        {
            public const string SERVER_URL = "https://instruments.example";
        }

        public static class TestConstants
        {
            public const string SERVER_URL = "https://203.0.113.10";
        }

    }

}
