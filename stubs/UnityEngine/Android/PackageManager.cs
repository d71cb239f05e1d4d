/*
 * Stand-in for android.content.pm.PackageManager, PackageInfo and Signature, over the app's
 * certificates that the host sets (none, one or more), and for java.security.MessageDigest, which
 * computes real digests.
 */
namespace Android
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Text;

	public class PackageManager
	{
		public const int GET_SIGNATURES = 64;

		/// <summary>
		/// The certificates that the app is signed with.
		/// </summary>
		public static byte[][] Certificates = { Encoding.UTF8.GetBytes("stand-in app certificate") };

		/// <summary>
		/// Any package name gets an info here, whereas Android throws NameNotFoundException for a
		/// package that isn't installed.
		/// </summary>
		public PackageInfo getPackageInfo(string packageName, int flags)
		{
			var info = new PackageInfo();
			info.packageName = packageName;
			if ((flags & GET_SIGNATURES) != 0)
			{
				info.signatures = Certificates.Select(c => new Signature(c)).ToArray();
			}
			return info;
		}
	}

	public class PackageInfo
	{
		public string packageName;
		public Signature[] signatures;
	}

	public class Signature
	{
		private readonly byte[] certificate;

		public Signature(byte[] certificate)
		{
			this.certificate = certificate;
		}

		public byte[] toByteArray()
		{
			return (byte[])certificate.Clone();
		}
	}

	public class MessageDigest
	{
		private readonly HashAlgorithm algorithm;
		private readonly MemoryStream input = new MemoryStream();

		private MessageDigest(HashAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		public static MessageDigest getInstance(string algorithm, string provider)
		{
			// Only SHA-1 works and provider is ignored; Java's getInstance also gives SHA-256 and
			// others.
			if (algorithm.Replace("-", "").ToUpperInvariant() != "SHA1")
			{
				throw new ArgumentException("java.security.NoSuchAlgorithmException: " + algorithm);
			}
			return new MessageDigest(SHA1.Create());
		}

		public void update(byte[] bytes)
		{
			input.Write(bytes, 0, bytes.Length);
		}

		public byte[] digest()
		{
			var hash = algorithm.ComputeHash(input.ToArray());
			input.SetLength(0);
			return hash;
		}
	}
}
