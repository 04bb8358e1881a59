/*
 * Deletes the value named by the first command-line argument from the Run key of every user hive
 * loaded under HKEY_USERS.
 */
using Microsoft.Win32;

namespace pelretix.Tools.Support.RegStartupCleaner
{
    class Program
    {
        static void Main(string[] args)
        {
            var valueName = args[0];
            foreach (var userId in Registry.Users.GetSubKeyNames())
            {
                // Any error in one hive is swallowed, so the remaining hives still get processed.
                try
                {
                    // Opened writable; hives lacking this key yield null and are skipped.
                    using (RegistryKey userRun = Registry.Users.OpenSubKey($@"{userId}\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                    {
                        if (userRun != null)
                        {
                            // Passing false means an absent value raises no exception.
                            userRun.DeleteValue(valueName, false);
                        }
                    }
                }
                catch { }
            }
        }
    }
}
