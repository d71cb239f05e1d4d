/*
 * Returns the app store receipt as a Base64 string, converting the UTF-8 text returned by native
 * code into a managed string.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins
{
    public static class IOSNSBundle
    {
        [DllImport("__Internal")]
        private static extern IntPtr IOSNSBundle_GetBase64EncodedAppStoreReceipt();
        
        public static string GetBase64EncodedAppStoreReceipt()
        {
            return Plugins.Utils.StringUtils.GetStringFromNativeUtf8(IOSNSBundle_GetBase64EncodedAppStoreReceipt());
        }
    }
}
