/*
 * Turns an XmlDocument into bytes, encrypts them with Rijndael and writes them to a file, and
 * loads a document back by reversing those steps from a stream or a path. The key and the IV both
 * come from the ASCII bytes of one static string. Encrypt and Decrypt each hold a lock on the
 * class type, so only one runs at a time. Separate helpers wrap RSA encryption with CSP key blobs
 * and build random strings of uppercase letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
namespace Security.Storage
{
    internal class EncryptedXmlStore
    {
        /// <summary>
        /// Its ASCII bytes serve as both key and IV. The IV must match Rijndael's default 16-byte
        /// block, so the string must stay 16 ASCII characters.
        /// </summary>
        static string keyText = "REPLACE_ME_KEY16";
        /// <summary>
        /// Encryption
        /// </summary>
        private static byte[] Encrypt(byte[] plainText, byte[] key, byte[] iv)
        {
            byte[] result;
            lock(typeof(EncryptedXmlStore))
            {
                RijndaelManaged cipher = new RijndaelManaged();
                ICryptoTransform encryptor = cipher.CreateEncryptor(key, iv);
                MemoryStream buffer = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(buffer, encryptor, CryptoStreamMode.Write);
                cryptoStream.Write(plainText, 0, plainText.Length);
                // Writes the final padded block. Without this call the buffer would be missing the
                // last block of ciphertext.
                cryptoStream.FlushFinalBlock();
                byte[] encrypted = buffer.ToArray();
                buffer.Close();
                cryptoStream.Close();
                result = encrypted;
            }
            return result;
        }
        /// <summary>
        /// Decryption
        /// </summary>
        private static byte[] Decrypt(byte[] cipherText, byte[] key, byte[] iv, out int length)
        {
            byte[] result;
            lock(typeof(EncryptedXmlStore))
            {
                RijndaelManaged cipher = new RijndaelManaged();
                ICryptoTransform decryptor = cipher.CreateDecryptor(key, iv);
                MemoryStream buffer = new MemoryStream(cipherText);
                CryptoStream cryptoStream = new CryptoStream(buffer, decryptor, CryptoStreamMode.Read);
                // Padded plaintext is never longer than its ciphertext, so this buffer is large
                // enough. Only the first length bytes hold data.
                byte[] decrypted = new byte[cipherText.Length];
                length = cryptoStream.Read(decrypted, 0, decrypted.Length);
                buffer.Close();
                cryptoStream.Close();
                result = decrypted;
            }
            return result;
        }
        /// <summary>
        /// Encrypt Data
        /// </summary>
        internal static byte[] EncryptRsa(byte[] data, byte[] publicKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob(publicKey);
            // Passing false selects PKCS#1 v1.5 padding rather than OAEP.
            byte[] encrypted = rsa.Encrypt(data, false);
            return encrypted;
        }
        /// <summary>
        /// Decrypt Data
        /// </summary>
        internal static byte[] DecryptRsa(byte[] data, byte[] privateKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Decrypting needs a blob that includes the private key.
            rsa.ImportCspBlob(privateKey);
            byte[] decrypted = rsa.Decrypt(data, false);
            byte[] result = decrypted;
            return result;

        }

        internal static void SaveEncrypted(XmlDocument document, string path)
        {
            FileStream file = null;
            try
            {
                MemoryStream buffer = new MemoryStream();
                document.Save(buffer);
                buffer.Position = 0;
                byte[] key = System.Text.Encoding.ASCII.GetBytes(keyText);
                byte[] iv = System.Text.Encoding.ASCII.GetBytes(keyText);
                byte[] encrypted = Encrypt(buffer.ToArray(), key, iv);
                // FileMode.Create replaces any existing file. The file is opened only after
                // encryption succeeds, and the finally block closes it whenever it was opened.
                file = new FileStream(path, FileMode.Create, FileAccess.Write);
                foreach (byte value in encrypted)
                    file.WriteByte(value);
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        internal static void LoadEncrypted(XmlDocument document, Stream stream)
        {
            List<byte> bytes = new List<byte>();
            // Reads from the stream's current position to its end. The stream is not closed here,
            // so the caller owns it.
            while (true)
            {
                int value = stream.ReadByte();
                if (value < 0)
                    break;
                bytes.Add((byte)value);
            }
            byte[] key = System.Text.Encoding.ASCII.GetBytes(keyText);
            byte[] iv = System.Text.Encoding.ASCII.GetBytes(keyText);
            int length;
            byte[] decrypted = Decrypt(bytes.ToArray(), key, iv, out length);
            // The stream is limited to length, so the unused tail of the oversized decryption
            // buffer is never parsed as XML.
            MemoryStream xmlStream = new MemoryStream(decrypted, 0, length);
            document.Load(xmlStream);
        }

        internal static void LoadEncryptedFromPath(XmlDocument document, string path)
        {
            // A missing file returns quietly and leaves the document unchanged.
            if (!File.Exists(path))
                return;
            FileStream file = null;
            try
            {
                file = new FileStream(path, FileMode.Open, FileAccess.Read);
                LoadEncrypted(document, file);
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        internal static string GenerateRandomLetters(int length)
        {
            StringBuilder letters = new StringBuilder();
            RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
            byte[] sample = new byte[4];
            int count = 0;
            while (count < length)
            {
                random.GetBytes(sample);
                // Dividing by 2^32 maps the unsigned value to a fraction in [0, 1). For example,
                // 2147483648 gives 0.5.
                double fraction = BitConverter.ToUInt32(sample, 0) / 4294967296.0;
                // 26 × fraction + 65, floored, lands in 65..90, the codes for 'A' to 'Z'. With 0.5
                // this is 78, which gives 'N'. A length of zero or less yields an empty string.
                Char letter = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * fraction + 65)));
                letters.Append(letter);
                count++;
            }
            string result = letters.ToString();
            return result;
        }
    }
}
