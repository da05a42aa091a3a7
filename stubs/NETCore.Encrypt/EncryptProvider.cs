// Stand-in for the NETCore.Encrypt package, which no registry here serves: only the members Token calls,
// real AES (CBC, PKCS7) with the key and IV taken from the given strings' UTF-8 bytes, Base64 cipher text.
using System.Security.Cryptography;
using System.Text;

namespace NETCore.Encrypt
{
    public static class EncryptProvider
    {
        private static Aes Create(string key, string vector)
        {
            var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(vector);
            return aes;
        }

        public static string AESEncrypt(string data, string key, string vector)
        {
            using var aes = Create(key, vector);
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV));
        }

        /// <summary>Throws on a wrong key or broken cipher text.</summary>
        public static string AESDecrypt(string data, string key, string vector)
        {
            using var aes = Create(key, vector);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(data), aes.IV));
        }
    }
}
