/*
 * Checks that the running Android package is signed with one expected certificate. It asks the
 * package manager for the package's signatures and hashes the first one with SHA-1. The 20-byte
 * digest is then compared with a fingerprint assembled from byte constants. A mismatch or an empty
 * signature list gives false.
 */
using UnityEngine;

// ReSharper disable once InconsistentNaming
namespace Plugins.Utils
{
    public class AndroidSignChecker
    {
        /// <summary>
        /// Flag passed to getPackageInfo so that the returned info includes the signatures field.
        /// </summary>
        const int GetSignatures = 64;
        private const byte Part1 = 0x87;
        private const byte Part2 = 0xC8;
        private const byte Part9 = 0xD5;
        private const byte Part3 = 0x39;
        private const byte Part8 = 0xF6;
        private const byte Part11 = 0x6A;
        private const byte Part18 = 0x52;
        private const byte Part13 = 0x1B;
        private const byte Part14 = 0x5D;
        private const byte Part17 = 0x53;
        private const byte Part6 = 0xD4;
        private const byte Part7 = 0x70;
        private const byte Part4 = 0x44;
        private const byte Part5 = 0x89;
        private const byte Part19 = 0x95;
        private const byte Part12 = 0x9A;
        private const byte Part16 = 0xEA;
        private const byte Part10 = 0x6B;
        private const byte Part15 = 0xF8;
        private const byte Part20 = 0x14;

        public static bool CheckPackageSign()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var packageManager = activity.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", activity.Call<string>("getPackageName"), GetSignatures))
            {
                AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");

                // With no signature there is nothing to verify, so the check fails.
                if (signatures.Length < 1) { return false; }

                // Only the first signature is hashed, and any others are ignored.
                byte[] sign = signatures[0].Call<byte[]>("toByteArray");
                bool result;
                // https://developer.android.com/reference/java/security/MessageDigest.html        
                using (var md = new AndroidJavaClass("java.security.MessageDigest"))
                using (var instance = md.CallStatic<AndroidJavaObject>("getInstance", "SHA1", "BC"))
                {
                    // SHA-1 from the "BC" provider yields a 20-byte digest, which matches the
                    // length of GetFingerPrint.
                    instance.Call("update", sign);
                    byte[] signHash = instance.Call<byte[]>("digest");
                    result = CompareBytes(signHash, GetFingerPrint());
                }
                // https://developer.android.com/reference/android/content/pm/Signature.html
                foreach (var sig in signatures)
                {
                    // Each array element is a separate Java reference, so each one is released
                    // here; the using blocks cover only the outer objects.
                    sig.Dispose();
                }
                return result;
            }
        }

        /// <summary>
        /// Builds the expected fingerprint: constant PartN goes to index N - 1, so Part1 fills
        /// index 0 and Part20 fills index 19. The order of the assignments has no effect on the
        /// result.
        /// </summary>
        static byte[] GetFingerPrint()
        {
            var fingerPrint = new byte[20];
            fingerPrint[0] = Part1;
            fingerPrint[5] = Part6;
            fingerPrint[6] = Part7;
            fingerPrint[2] = Part3;
            fingerPrint[11] = Part12;
            fingerPrint[3] = Part4;
            fingerPrint[7] = Part8;
            fingerPrint[10] = Part11;
            fingerPrint[1] = Part2;
            fingerPrint[4] = Part5;
            fingerPrint[13] = Part14;
            fingerPrint[8] = Part9;
            fingerPrint[17] = Part18;
            fingerPrint[9] = Part10;
            fingerPrint[16] = Part17;
            fingerPrint[14] = Part15;
            fingerPrint[15] = Part16;
            fingerPrint[12] = Part13;
            fingerPrint[18] = Part19;
            fingerPrint[19] = Part20;
            return fingerPrint;
        }

        static bool CompareBytes(byte[] src, byte[] control)
        {
            // A length mismatch is logged and fails at once; for example a 32-byte array compared
            // with the 20-byte fingerprint gives false.
            if (src.Length != control.Length)
            {
                Debug.LogErrorFormat("Invalid length {0} != {1}", src.Length, control.Length);
                return false;
            }
            for (int index = 0; index < src.Length; index++)
            {
                // Returns at the first differing byte, so a true result needs every position to
                // match.
                if (src[index] != control[index])
                { 
                    return false;
                }
            }
            return true;
        }
    }
}
