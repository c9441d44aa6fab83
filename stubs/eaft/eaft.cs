// Stand-in for the maker's eaft.decrypter library and the IKVM java classes it returns: package files are AES-CBC encrypted with the package's security key (hex), their 16-byte IV first.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace eaft.decrypter
{
    internal static class PackageCipher
    {
        /// <summary>
        /// A decrypting stream over a package file, keyed by the hex security key.
        /// </summary>
        internal static CryptoStream OpenDecrypted(Stream file, string securityKey)
        {
            byte[] iv = new byte[16];
            file.ReadExactly(iv);
            using (Aes aes = Aes.Create())
            {
                return new CryptoStream(file, aes.CreateDecryptor(Convert.FromHexString(securityKey), iv), CryptoStreamMode.Read);
            }
        }
    }

    public class DecryptAndPlay
    {
        private readonly string packageFilePath;
        private volatile bool cancelled;
        private int error;

        public DecryptAndPlay(string packageFilePath) => this.packageFilePath = packageFilePath;

        /// <summary>
        /// Writes the package file decrypted with the security key to outputPath. On failure it
        /// returns null and getError tells why: -12 not a package file, -2 not this key's file, -11
        /// a read or write failure or a cancel.
        /// </summary>
        public java.io.File decryptFile(string outputPath, string securityKey, string key, string token)
        {
            try
            {
                using (FileStream input = File.OpenRead(packageFilePath))
                {
                    if (input.Length < 32 || input.Length % 16 != 0)
                    {
                        error = -12;
                        return null;
                    }
                    using (CryptoStream decrypted = PackageCipher.OpenDecrypted(input, securityKey))
                    using (FileStream output = File.Create(outputPath))
                    {
                        byte[] buffer = new byte[81920];
                        int read;
                        while ((read = decrypted.Read(buffer, 0, buffer.Length)) > 0 && !cancelled)
                            output.Write(buffer, 0, read);
                    }
                }
                if (!cancelled)
                    return new java.io.File(outputPath);
                error = -11;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                error = -2;
            }
            catch (Exception)
            {
                error = -11;
            }
            File.Delete(outputPath);
            return null;
        }

        public void cancelDecryption() => cancelled = true;

        public int getError() => error;
    }

    /// <summary>
    /// Takes package files into this machine's library. The licence period and security key of
    /// each package of the folder, as the server gave them, are kept in its package.config, a
    /// line a package, and the activation code last given in license.txt.
    /// </summary>
    public class ConvertAndAdd
    {
        private const string ConfigurationFile = "package.config";
        private const string LicenseFile = "license.txt";
        private readonly string packagePath;
        private MediaRecord mediaRecord;

        public ConvertAndAdd(string packagePath, string loginId, string password, string ip, string port, string buildNumber, string modelNumber)
        {
            this.packagePath = packagePath;
        }

        /// <summary>
        /// Adds the package's line, period and key separated by a tab; a renewal replaces the line of its key.
        /// </summary>
        public void writePackageConfiguration(string packagePath, string licencePeriod, string securityKey)
        {
            string configuration = Path.Combine(packagePath, ConfigurationFile);
            string[] lines = File.Exists(configuration) ? File.ReadAllLines(configuration) : new string[0];
            File.WriteAllLines(configuration, lines.Where(line => !line.EndsWith("\t" + securityKey)).Append(licencePeriod + "\t" + securityKey).ToArray());
        }

        public void writeLicense(string packagePath, string activationCode)
        {
            File.WriteAllText(Path.Combine(packagePath, LicenseFile), activationCode);
        }

        /// <summary>
        /// Checks that the file decrypts with the security key of a package of the folder and makes
        /// its media record, bound to this machine's MAC address. 1 on success, -1 without a
        /// package configuration, -2 when the file is none of its packages'.
        /// </summary>
        public int startReEncryption(string macAddress, string filePath, string token)
        {
            string configuration = Path.Combine(packagePath, ConfigurationFile);
            if (!File.Exists(configuration))
                return -1;
            foreach (string line in File.ReadAllLines(configuration))
            {
                try
                {
                    using (FileStream file = File.OpenRead(filePath))
                    using (CryptoStream decrypted = PackageCipher.OpenDecrypted(file, line.Substring(line.LastIndexOf('\t') + 1)))
                    {
                        decrypted.CopyTo(Stream.Null);
                    }
                    mediaRecord = new MediaRecord(filePath, Path.GetFileNameWithoutExtension(filePath), Path.GetFileName(filePath), macAddress, token);
                    return 1;
                }
                catch (Exception)
                {
                }
            }
            return -2;
        }

        public MediaRecord getMediaRecord() => mediaRecord;
    }

    public class MediaRecord
    {
        private readonly string filePath, title, thumbname, key, token;

        internal MediaRecord(string filePath, string title, string thumbname, string key, string token)
        {
            this.filePath = filePath;
            this.title = title;
            this.thumbname = thumbname;
            this.key = key;
            this.token = token;
        }

        public string getFilePath() => filePath;
        public string getTitle() => title;
        public string getThumbname() => thumbname;
        public string getKey() => key;
        public string getToken() => token;
    }
}

namespace java.io
{
    public class File
    {
        private readonly string path;

        public File(string path) => this.path = path;

        public string getAbsolutePath() => System.IO.Path.GetFullPath(path);
    }
}

namespace java.net
{
    public static class URLEncoder
    {
        /// <summary>
        /// Java's form encoding: letters, digits and . - * _ stay, a space becomes +, and every
        /// other byte of the text in that encoding becomes %XX.
        /// </summary>
        public static string encode(string s, string enc)
        {
            StringBuilder encoded = new StringBuilder();
            foreach (byte b in Encoding.GetEncoding(enc).GetBytes(s))
            {
                char c = (char)b;
                if (char.IsAsciiLetterOrDigit(c) || ".-*_".IndexOf(c) >= 0)
                    encoded.Append(c);
                else if (c == ' ')
                    encoded.Append('+');
                else
                    encoded.Append('%').Append(b.ToString("X2"));
            }
            return encoded.ToString();
        }
    }
}
