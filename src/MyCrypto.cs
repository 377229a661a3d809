using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Nop.Plugin.Shipping.BoxNow
{
    /// <summary>
    /// Helpers for string encryption and for activation-code checks.
    /// </summary>
    internal static class MyCrypto
    {
        static byte[] _salt = (new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 });


        /// <summary>
        /// Output layout: a 4-byte IV length, then the IV, then the ciphertext, all in Base64.
        /// DecryptStringAES reads the same layout back, so change both together.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;                       // Encrypted string to return
            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                // KeySize / 8 turns bits into bytes, for example 256 bits gives a 32-byte key.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // Read the buffer only after the crypto stream is disposed, since disposing
                    // flushes the final padded block.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }


        /// <summary>
        /// Any failure, such as bad Base64, a wrong secret or bad padding, returns the input
        /// unchanged instead of throwing. Callers cannot tell plain text from a failed decrypt.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the RijndaelManaged object
            // used to decrypt the data.
            RijndaelManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create the streams used for decryption.                
                byte[] bytes = Convert.FromBase64String(cipherText);
                using (MemoryStream msDecrypt = new MemoryStream(bytes))
                {
                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Get the initialization vector from the encrypted stream
                    aesAlg.IV = ReadByteArray(msDecrypt);
                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                return cipherText;
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }


        /// <summary>
        /// Reads a 4-byte length prefix, then exactly that many bytes. It throws if either read
        /// comes up short.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }


        /// <summary>
        /// The licType argument is not part of the hashed text. The result is the first 12 hex
        /// characters of the hash, grouped as "XXXX-XXXX-XXXX".
        /// </summary>
        public static string crypto2Hash(string text2hash, string nopModule, string licType, string ver)
        {

            text2hash = text2hash + nopModule + ver;


            byte[] tmpHash;
            byte[] array = System.Text.Encoding.ASCII.GetBytes(text2hash);
            tmpHash = new MD5CryptoServiceProvider().ComputeHash(array);

            string strHash = ByteArrayToString(tmpHash).Substring(0, 12);

            // return dash separated hash segments
            return strHash.Substring(0, 4) + "-" + strHash.Substring(4, 4) + "-" + strHash.Substring(8, 4);

        }

        /// <summary>
        /// The loop stops one byte short of the array length.
        /// </summary>
        private static string ByteArrayToString(byte[] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length - 1; i++)
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }

        /// <summary>
        /// Because licType does not change the hash, the first comparison that matches returns
        /// Full.
        /// </summary>
        public static LicType Check(string url, string nopModule, string ver, string code)
        {
            url = ExtractDomain(url);
            string param = url;
            if (crypto2Hash(param, nopModule, "", ver) == code)
                return LicType.Full;
            if (crypto2Hash(param, nopModule, "Trial", ver) == code)
                return LicType.Trial;
            if (crypto2Hash(param, nopModule, "Demo", ver) == code)
                return LicType.Demo;
            if (crypto2Hash(param, nopModule, "Free", ver) == code)
                return LicType.Free;
            return LicType.Error;
        }

        public static string ExtractDomain(string sUrl)
        {
            Uri url = new Uri(sUrl);
            string[] parsedUrl = url.Host.Split('.');
            if (parsedUrl.Length >= 2)
            {
                string middle = string.Empty;
                for (int i = 0; i < parsedUrl.Length; i++)
                {
                    if (string.Compare(parsedUrl[i], "www", true) != 0)
                        middle += "." + parsedUrl[i];
                }
                return middle.Substring(1).ToLower();
            }
            // none standard url is supplied
            return sUrl;
        }

    }
}
