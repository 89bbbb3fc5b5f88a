namespace Common.Cryptography
{
    using Newtonsoft.Json;
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encryption extension methods.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Serializes the instance (or uses the caller's serializer) and returns the Base64 digest;
        /// equal serialized text gives equal hashes.
        /// </summary>
        private static string ComputeHash<TInstance, THashAlgorithm>(TInstance instance, Func<TInstance, string> serializeToString = null) where THashAlgorithm : HashAlgorithm, new()
        {
            using var hashAlgorithm = new THashAlgorithm();
            string instanceSerialized = null;


            if (serializeToString != null)
            {
                instanceSerialized = serializeToString.Invoke(instance);
            }
            else
            {
                // Reference loops are skipped rather than thrown, so cyclic graphs still hash,
                // with the repeated references left out.
                instanceSerialized = JsonConvert.SerializeObject(instance, new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            }
            // Encoding.Default depends on the platform, so the same object can hash differently
            // across runtimes; keep it if existing stored hashes must still match.
            var bytes = Encoding.Default.GetBytes(instanceSerialized);
            // The return value is unused; the digest is read from Hash afterwards.
            hashAlgorithm.ComputeHash(bytes);
            // Base64 of the digest, e.g. 32 bytes of SHA256 become 44 characters.
            return Convert.ToBase64String(hashAlgorithm.Hash);
        }

        /// <summary>
        /// Gets the MD5 hash value for the string passed in.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetMD5Hash<T>(this T instance, Func<T, string> serializeToString = null)
        {
            // Uses the custom serializer when one is given, otherwise JSON.
            return ComputeHash<T, MD5CryptoServiceProvider>(instance, serializeToString);
        }

        /// <summary>
        /// Gets the MD5 hash value instance using the default serialization method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetMD5Hash<T>(this T instance)
        {
            // Always hashes the default JSON form.
            return ComputeHash<T, MD5CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Gets the SHA1 hash value for the string passed in.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA1Hash<T>(this T instance, Func<T, string> serializeToString = null)
        {
            // Uses the custom serializer when one is given, otherwise JSON.
            return ComputeHash<T, SHA1CryptoServiceProvider>(instance, serializeToString);
        }

        /// <summary>
        /// Gets the SHA1 hash value instance using the default serialization method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA1Hash<T>(this T instance)
        {
            return ComputeHash<T, SHA1CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Gets the SHA256 hash value for the string passed in.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA256Hash<T>(this T instance, Func<T, string> serializeToString = null)
        {
            // Uses the custom serializer when one is given, otherwise JSON.
            return ComputeHash<T, SHA256CryptoServiceProvider>(instance, serializeToString);
        }

        /// <summary>
        /// Gets the SHA256 hash value instance using the default serialization method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA256Hash<T>(this T instance)
        {
            return ComputeHash<T, SHA256CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Gets the SHA384 hash value for the string passed in.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA384Hash<T>(this T instance, Func<T, string> serializeToString = null)
        {
            // Uses the custom serializer when one is given, otherwise JSON.
            return ComputeHash<T, SHA384CryptoServiceProvider>(instance, serializeToString);
        }

        /// <summary>
        /// Gets the SHA384 hash value instance using the default serialization method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA384Hash<T>(this T instance)
        {
            return ComputeHash<T, SHA384CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Gets the SHA512 hash value for the string passed in.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA512Hash<T>(this T instance, Func<T, string> serializeToString = null)
        {
            // Uses the custom serializer when one is given, otherwise JSON.
            return ComputeHash<T, SHA512CryptoServiceProvider>(instance, serializeToString);
        }

        /// <summary>
        /// Gets the SHA512 hash value instance using the default serialization method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>Instance hash.</returns>
        public static string GetSHA512Hash<T>(this T instance)
        {
            return ComputeHash<T, SHA512CryptoServiceProvider>(instance);
        }
    }
}
