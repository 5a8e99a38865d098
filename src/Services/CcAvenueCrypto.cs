using System.Security.Cryptography;
using System.Text;

namespace DorveLia_Services
{
    /// <summary>
    /// The payment gateway's request encryption: AES-128-CBC with the MD5 of the working key as key,
    /// the bytes 0..15 as IV, and hex text on the wire.
    /// </summary>
    public static class CcAvenueCrypto
    {
        private static readonly byte[] InitVector = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();

        public static string Encrypt(string plainText, string workingKey)
        {
            using var aes = Create(workingKey);
            return Convert.ToHexStringLower(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), InitVector));
        }

        public static string Decrypt(string cipherHex, string workingKey)
        {
            using var aes = Create(workingKey);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(cipherHex.Trim()), InitVector));
        }

        private static Aes Create(string workingKey)
        {
            var aes = Aes.Create();
            aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(workingKey));
            return aes;
        }
    }
}
