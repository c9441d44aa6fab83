// Stand-in for the maker's zenmelor.decrypter.utils library: AES-256-CBC keyed by the SHA-256 of the MAC address.
using System.Security.Cryptography;
using System.Text;

namespace zenmelor.decrypter.utils
{
    public class Utils
    {
        /// <summary>
        /// Encrypts the UTF-8 text with a key made from the MAC address; the random IV leads the
        /// result.
        /// </summary>
        public static byte[] commonEncryptionWithMac(string value, string macAddress)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(macAddress ?? ""));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value ?? ""), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return result;
            }
        }

        /// <summary>
        /// The inverse of commonEncryptionWithMac; a different MAC address makes it throw.
        /// </summary>
        public static string commonDecryptionWithMac(byte[] value, string macAddress)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(macAddress ?? ""));
                return Encoding.UTF8.GetString(aes.DecryptCbc(value[16..], value[..16]));
            }
        }
    }
}
