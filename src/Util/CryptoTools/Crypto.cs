/*
 * The program's fixed keys: DES for the scanner state and cached view records, AES for the fields
 * of the report and URL list files. The keys never change, so what one run writes the next run
 * reads.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Util.CryptoTools
{
    public static class Crypto
    {
        private static readonly byte[] DesKey = { 0x41, 0x6C, 0x76, 0x6F, 0x6C, 0x69, 0x61, 0x31 };
        private static readonly byte[] DesIv = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        private static readonly byte[] AesKey = Encoding.ASCII.GetBytes("Alvolia privacy cleaner key 0256");
        private static readonly byte[] AesIv = Encoding.ASCII.GetBytes("Alvolia iv 00016");

        public static DESCryptoServiceProvider DesCryptoServiceProvider
        {
            get
            {
                var des = new DESCryptoServiceProvider();
                des.Key = DesKey;
                des.IV = DesIv;
                return des;
            }
        }

        /// <summary>
        /// Base64 text, so the result fits in one field of a ';'-separated line.
        /// </summary>
        public static string EncryptStringAes(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(AesKey, AesIv))
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptStringAes(string cipherText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(AesKey, AesIv))
            {
                var bytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
