// Stand-in for the maker's core library (Eonevpn.Core.Security), which is not in the repo.
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Eonevpn.Core.Security
{
    public class SecureOptions
    {
        public string BrandName { get; set; }
        public string HomeURL { get; set; }
        public string AdmURL { get; set; }
        public byte[] Entropy { get; set; }
        public DataProtectionScope Scope { get; set; }
        public string DefaultConnectSelected { get; set; }
        public string DefaultDisConnectSelected { get; set; }
        public string AppVersion { get; set; }
    }

    /// <summary>
    /// The user's settings, kept in a file named after the brand and encrypted with ProtectedData
    /// under the options' Entropy and Scope.
    /// </summary>
    public class SecureSettings
    {
        public static SecureOptions Options { get; private set; }

        public string UserId { get; set; } = string.Empty;
        public bool IsRememberId { get; set; }
        public bool IsAutoLogin { get; set; }
        public string AutoLoginId { get; set; } = string.Empty;

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Options.BrandName + ".dat");

        public static void Initialize(SecureOptions options)
        {
            Options = options;
        }

        /// <summary>
        /// Gives the defaults where there is no file or it can't be read.
        /// </summary>
        public static SecureSettings Load()
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Options.Entropy, Options.Scope);
                return JsonConvert.DeserializeObject<SecureSettings>(Encoding.UTF8.GetString(data)) ?? new SecureSettings();
            }
            catch (Exception)
            {
                return new SecureSettings();
            }
        }

        public void Save()
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
            File.WriteAllBytes(FilePath, ProtectedData.Protect(data, Options.Entropy, Options.Scope));
        }
    }
}
