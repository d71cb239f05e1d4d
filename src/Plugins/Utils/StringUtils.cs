/*
 * Converts between managed strings and null-terminated UTF-8 buffers in unmanaged memory for
 * native calls.
 */
namespace Plugins.Utils
{
	using System;
	using System.Runtime.InteropServices;

	public static class StringUtils
	{
		public static IntPtr AllocNativeUtf8FromString(string managedString)
		{
			int len = System.Text.Encoding.UTF8.GetByteCount(managedString);
			// One extra byte holds the terminator; for example "é" encodes to 2 bytes, giving a
			// 3-byte buffer.
			var buffer = new byte[len + 1];
			var lenEncoded = System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
			if (lenEncoded != len)
			{
				UnityEngine.Debug.LogError(string.Format("AllocNativeUtf8FromString, UTF8.GetBytes returned {0}, but expected {1}", lenEncoded, len));
			}
			buffer[buffer.Length - 1] = 0x00;
			// The caller owns this memory and must release it with Marshal.FreeHGlobal.
			IntPtr nativeUtf8 = Marshal.AllocHGlobal(buffer.Length);
			Marshal.Copy(buffer, 0, nativeUtf8, buffer.Length);
			return nativeUtf8;
		}

		public static string GetStringFromNativeUtf8(this IntPtr nativeUtf8)
		{
			if (nativeUtf8 == IntPtr.Zero)
			{
				return null;
			}
			// Counts bytes up to the zero terminator, and that count is the length that gets
			// decoded.
			int len = 0;
			while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;
			if (0 == len)
			{
				return string.Empty;
			}
			var buffer = new byte[len];
			Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
			return System.Text.Encoding.UTF8.GetString(buffer);
		}
	}
}
