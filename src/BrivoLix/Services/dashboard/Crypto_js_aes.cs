using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrivoLix.Services.dashboard
{
    public class Crypto_js_aes
    {
        /// <summary>
        /// Key and IV are the UTF-8 bytes of the strings, so their byte lengths must be valid AES
        /// sizes: key 16, 24 or 32, IV 16. A 16-character ASCII key gives AES-128.
        /// </summary>
        public string DecryptStringAES(string encrypted_string, string key, string iv_string)
        {
            byte[] _key = Encoding.UTF8.GetBytes(key);
            byte[] _iv = Encoding.UTF8.GetBytes(iv_string);

            // Throws FormatException when the text is not valid base64.
            byte[] e_string = Convert.FromBase64String(encrypted_string);

            return DecryptStringFromBytes(e_string, _key, _iv);
        }

        private static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
            {
                // Empty arrays are reported as ArgumentNullException too, not ArgumentException.
                throw new ArgumentNullException("cipherText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null || iv.Length == 0)
            {
                throw new ArgumentNullException("iv");
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext=null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                // FeedbackSize matters only in feedback modes; CBC uses the default 128-bit block.
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = key;
                rijAlg.IV = iv;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // A wrong key or IV usually shows up here as a CryptographicException from
                        // the padding check during ReadToEnd.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
