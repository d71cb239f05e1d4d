/*
 * Exposes the advertising identifier read from native code, fetched on first access and then
 * cached; if the read yields null, the next access asks native code again.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins
{
	public static class IOSAdSupport
	{
		[DllImport("__Internal")]
		private static extern System.IntPtr IOSGetIDFA();

		private static string idfa = null;

		public static string IDFA
		{
			get
			{
				return idfa ?? (idfa = GetIDFA());
			}
		}

		private static string GetIDFA()
		{
			return Plugins.Utils.StringUtils.GetStringFromNativeUtf8(IOSGetIDFA());
		}
	}
}
