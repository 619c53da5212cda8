/*
 * Encrypts strings with AES and decrypts them again, packing each result as Base64 ciphertext, the
 * ";" delimiter, then the Base64 IV. Encode and Decode are the entry points; both derive the same
 * key from a fixed passphrase and salt through GetKey, so a value decodes only when those
 * derivation inputs match. The byte work is done by ConvertString2ByteArray and
 * ConvertByteArray2String. Encode and Decode catch every exception, log it through the resolved
 * ILoggerService and return null instead of throwing.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ServiceApp.Core.Utils
{
    internal class CryptAnalytics
    {
        //DO NOT CHANGE THIS CODE
        #region //Internal functions
        // Key Bytes should be 16, 24, 32 long.
        private static readonly string _keyString = "REPLACE_WITH_ENCRYPTION_KEY"; 
        private static readonly string _delimitter = ";";
        public static string Encode(string value)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    //Use of AES is purely for functional purpose.
                    //Switch to other secure and trusted symmetric Encryption Algorithm, if required
                    aes.Key = GetKey(_keyString);
                    // Aes.Create gives a fresh random IV on each call, so encoding the same text
                    // twice yields different output, and the IV must travel with the ciphertext
                    // for Decode to use. For null or empty value the helper returns null,
                    // Convert.ToBase64String then throws ArgumentNullException, and the catch
                    // turns that into a logged null.
                    return Convert.ToBase64String(ConvertString2ByteArray(value, aes.Key, aes.IV)) + _delimitter + Convert.ToBase64String(aes.IV);
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("CryptAnalytics::Encode(), Encode Data Error", ex);
                return null;
            }
        }
        public static string Decode(string encodedString)
        {
            try
            {
                if (!string.IsNullOrEmpty(encodedString) && encodedString.Contains(_delimitter))
                {
                    //Use of AES is purely for functional purpose.
                    //Switch to other secure and trusted symmetric Encryption Algorithm, if required
                    string ivString = encodedString.Substring(encodedString.IndexOf(_delimitter) + 1, encodedString.Length - encodedString.IndexOf(_delimitter) - 1);
                    // Splitting at the first delimiter keeps the IV as everything after it, e.g.
                    // "abc=;xyz=" becomes ciphertext "abc=" and IV "xyz="; Base64 text never
                    // contains ";".
                    encodedString = encodedString.Substring(0, encodedString.IndexOf(_delimitter));
                    // An empty half, such as ";xyz=", falls through to the format-error log below.
                    if (!string.IsNullOrEmpty(encodedString) && !string.IsNullOrEmpty(ivString))
                    {
                        byte[] buffer = Convert.FromBase64String(encodedString);
                        byte[] iv = Convert.FromBase64String(ivString);
                        return ConvertByteArray2String(buffer, GetKey(_keyString), iv);
                    }
                }
                // When the split already happened, encodedString holds only the part before the
                // delimiter, so only that part is logged.
                AppFactory.Resolve<ILoggerService>().LogError("CryptAnalytics::Decode(), Decode Data Format Error : Decode input value : " + encodedString, null);
                return null;
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("CryptAnalytics::Decode(), Decode Data Error : Decode input value : " + encodedString, ex);
                return null;
            }
        }
        /// <summary>
        /// Stretches the passphrase with PBKDF2 through Rfc2898DeriveBytes; the default 32 bytes
        /// gives an AES-256 key. Unlike the public methods it rethrows after logging, leaving the
        /// caller's catch to return null.
        /// </summary>
        private static byte[] GetKey(string strVal, int keyBytesLength = 32)
        {
            byte[] salt = Encoding.ASCII.GetBytes("REPLACE_WITH_SALT");
            //Best practice to increase the iterations to 10000 or higher for better security and getting good result.
            const int iterations = 500;
            try
            {
                using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(strVal, salt, iterations))
                {
                    byte[] bb = rfc2898DeriveBytes.GetBytes(keyBytesLength);
                    return bb;
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("CryptAnalytics::GetKey(), Error while getting decode key", ex);
                throw;
            }
        }
        /// <summary>
        /// Returns null when the text, key or IV is null or empty; otherwise encrypts with the Aes
        /// defaults, CBC mode with PKCS7 padding, writing the text through StreamWriter as UTF-8.
        /// </summary>
        private static byte[] ConvertString2ByteArray(string stringValue, byte[] key, byte[] iv)
        {
            //Checking argument
            if (stringValue == null || stringValue.Length <= 0)
                return null;
            if (key == null || key.Length == 0)
                return null;
            if (iv == null || iv.Length == 0)
                return null;
            byte[] encrypted;
            using (Aes aesObj = Aes.Create())
            {
                aesObj.Key = key;
                aesObj.IV = iv;

                // Encryption
                using (MemoryStream encryptionStream = new MemoryStream())
                {
                    using (ICryptoTransform en = aesObj.CreateEncryptor())
                    using (CryptoStream crypt = new CryptoStream(encryptionStream, en, CryptoStreamMode.Write))
                    using (StreamWriter crypt_writer = new StreamWriter(crypt))
                    {
                        crypt_writer.Write(stringValue);
                    }
                    // ToArray must run after the writer block is disposed, because disposal
                    // flushes the writer and makes CryptoStream write the final padded block;
                    // MemoryStream still allows ToArray once closed.
                    encrypted = encryptionStream.ToArray();
                }
            }
            return encrypted;
        }
        /// <summary>
        /// Reverses ConvertString2ByteArray with the same key and IV, returning null for empty
        /// input.
        /// </summary>
        private static string ConvertByteArray2String(byte[] encodedValue, byte[] key, byte[] iv)
        {
            //Checking argument
            if (encodedValue == null || encodedValue.Length == 0)
                return null;
            if (key == null || key.Length == 0)
                return null;
            if (iv == null || iv.Length == 0)
                return null;
            string result = null;
            using (Aes aesObj = Aes.Create())
            {
                aesObj.Key = key;
                aesObj.IV = iv;

                // Decryption
                using (MemoryStream decryptionStream = new MemoryStream(encodedValue))
                using (ICryptoTransform de = aesObj.CreateDecryptor())
                using (CryptoStream crypt = new CryptoStream(decryptionStream, de, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypt))
                {
                    // Padding is checked when the last block is read, so a wrong key or IV most
                    // often throws here and reaches Decode's catch.
                    result = reader.ReadToEnd();
                }

            }
            return result;

        }

        #endregion //Internal functions
    }
}
