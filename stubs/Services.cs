// Stand-in for the maker's core library (Eonevpn.Core.Services), which is not in the repo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Eonevpn.Core.Services
{
    /// <summary>
    /// Plain stand-in for the VPN connection: the device driver behind it is not rebuilt, so there
    /// is no tunnel to open or close.
    /// </summary>
    public class VpnConnection
    {
        public static VpnConnection Instance { get; private set; }

        public static void Initialize(string name)
        {
            Instance = new VpnConnection();
        }

        public Task DisconnectAsync() => Task.CompletedTask;
    }

    public class SettingManager
    {
        private static readonly string BasePath = AppDomain.CurrentDomain.BaseDirectory;

        public SettingManager(string name)
        {
        }

        /// <summary>
        /// Plain stand-in for the update service: completes without contacting anything.
        /// </summary>
        public Task CheckForUpdatesAsync(string updater, int count) => Task.CompletedTask;

        /// <summary>
        /// Deletes the given files, relative to the program's folder; a failure is passed over.
        /// </summary>
        public void DeleteFiles(IEnumerable<string> files)
        {
            foreach (string file in files)
            {
                try
                {
                    File.Delete(Path.Combine(BasePath, file));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletes the files in a folder of the program's folder, and in its subfolders when
        /// recursive; a failure is passed over.
        /// </summary>
        public void DeleteCurrentDirectoryFilesSafe(string folder, bool recursive)
        {
            string path = Path.Combine(BasePath, folder);
            if (!Directory.Exists(path)) return;

            DeleteFiles(Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
        }
    }
}
