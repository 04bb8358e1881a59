/*
 * Runs the built RegStartupCleaner.exe as a separate mono process against a throwaway registry. It
 * checks that the named value is deleted from each user's Run key, that other values stay, and
 * that no Run key is created for a user who has none.
 */
namespace pelretix.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using Xunit;

    public class RegStartupCleanerTests
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void DeletesTheNamedValueFromEveryUserRunKeyAndKeepsTheRest()
        {
            // Mono keeps HKEY_USERS in files under $MONO_REGISTRY_PATH/Users; the path is read when
            // this process first touches the registry.
            var registryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            using (var run = Registry.Users.CreateSubKey($@"S-1-5-21-1001\{RunKey}"))
            {
                run.SetValue("KeyboardIndicator", @"C:\app.exe");
                run.SetValue("Other", @"C:\other.exe");
            }
            // This second user has SOFTWARE but no Run subkey; the final null check shows the
            // cleaner leaves it without one.
            Registry.Users.CreateSubKey(@"S-1-5-21-1002\SOFTWARE").Dispose();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegStartupCleaner.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" KeyboardIndicator") { UseShellExecute = false };
            // The child process gets the same path, so it reads and writes the same HKEY_USERS
            // files this test seeded.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            using (var run = Registry.Users.OpenSubKey($@"S-1-5-21-1001\{RunKey}"))
            {
                // Only "Other" may remain.
                Assert.Equal(new[] { "Other" }, run.GetValueNames());
            }
            Assert.Null(Registry.Users.OpenSubKey($@"S-1-5-21-1002\{RunKey}"));
            Directory.Delete(registryPath, true);
        }
    }
}
