using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// Application values that any thread may read: the paths are read once and kept. Reachability
    /// honours the design console's override.
    /// </summary>
    public static class ApplicationUtils
    {
        private static string persistentDataPath;
        private static string temporaryCachePath;

        public static string PersistentDataPath
        {
            get { return persistentDataPath ?? (persistentDataPath = Application.persistentDataPath); }
        }

        public static string TemporaryCachePath
        {
            get { return temporaryCachePath ?? (temporaryCachePath = Application.temporaryCachePath); }
        }

        public static NetworkReachability InternetReachability
        {
            get
            {
                var constants = GameplayConfigurationConstantsManager.Instance;
                if (constants != null && constants.OverrideReachability.HasValue)
                    return constants.OverrideReachability.Value;
                return Application.internetReachability;
            }
        }

        public static void OpenURL(string url)
        {
            Application.OpenURL(url);
        }
    }

    public static class SaveUtil
    {
        public static string PersistentDataPath()
        {
            return ApplicationUtils.PersistentDataPath;
        }

        /// <summary>
        /// Writes a temporary file beside the target and then moves it over, so a crash mid-write
        /// leaves the old file whole.
        /// </summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            string temp = path + ".tmp";
            File.WriteAllBytes(temp, bytes);
            File.Move(temp, path, true);
        }
    }

    /// <summary>
    /// Framework logging through the engine's log.
    /// </summary>
    public static class Log
    {
        public static void W(string message)
        {
            Debug.LogWarning(message);
        }

        public static void TagW(string tag, string message)
        {
            Debug.LogWarning(tag + ": " + message);
        }

        public static void TagE(string tag, string message, Exception exception)
        {
            Debug.LogError(tag + ": " + message + (exception != null ? "\n" + exception : string.Empty));
        }
    }

    public static class EncryptionUtil
    {
        /// <summary>
        /// Checks a Google in-app billing signature: RSA with SHA-1 and PKCS#1 v1.5 padding over
        /// data, with key an X.509 SubjectPublicKeyInfo in DER. A malformed key or signature is a
        /// failed check.
        /// </summary>
        public static bool VerifyGPGIABSignature(byte[] data, byte[] signature, byte[] key)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(key, out _);
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
