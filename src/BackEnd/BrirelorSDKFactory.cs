/*
 * Lazily creates one shared IBrirelorSDK, a BrirelorAwsSDK built from the URL and token that
 * ServerInfoLoader supplies.
 */
namespace Brirelor.BackEnd
{
    using System;
    using Shared.Helpers;

    public sealed class BrirelorSDKFactory
    {
        private static IBrirelorSDK brirelorSDKInstance = null;
        private static readonly object lockobj = new Object();

        public static IBrirelorSDK Instance
        {
            get
            {
                // The check outside the lock skips locking once the instance exists. The check
                // inside it stops a thread that waited on the lock from building a second
                // instance.
                if (brirelorSDKInstance == null)
                {
                    lock (lockobj)
                    {
                        if (brirelorSDKInstance == null)
                        {
                            var sdkInfo = ServerInfoLoader.Instance.BrirelorSDKInfo;

                            brirelorSDKInstance = new BrirelorAwsSDK(sdkInfo.url, sdkInfo.stoken);
                        }
                    }
                }

                return brirelorSDKInstance;
            }
        }
    }
}
