/*
 * Tests the settings section of App.config and a full update run against the stub server, hosted
 * in the same process. The update test runs in a separate AppDomain. It starts the server over a
 * temporary folder, fetches its file list through a WCF channel, and lets FileExt.UpdateFile copy
 * the changed files into the application base folder.
 */
extern alias stub;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using MyLibrary;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Тесты, которые читают или пишут App.config, не выполняются параллельно
    /// </summary>
    [CollectionDefinition("AppConfig", DisableParallelization = true)]
    public class AppConfigCollection { }

    /// <summary>
    /// Config_reads_and_saves_the_settings writes App.config, so these tests share the non-parallel
    /// collection.
    /// </summary>
    [Collection("AppConfig")]
    public class UpdaterTests
    {
        [Fact]
        public void Config_reads_and_saves_the_settings()
        {
            var config = new Config("AppSettings");
            Assert.Equal("Updater", config.AppSettings.Header);
            Assert.Equal("MyApp.exe", config.AppSettings.AppName);
            Assert.Equal("localhost:6666", config.AppSettings.ServerAddress);

            config.AppSettings.Header = "Changed";
            config.Save();
            try
            {
                Assert.Equal("Changed", new Config("AppSettings").AppSettings.Header);
            }
            finally
            {
                // Restores the original header so later runs still see the expected values.
                config.AppSettings.Header = "Updater";
                config.Save();
            }
        }

        [Fact]
        public void UpdateFile_downloads_the_changed_files_from_the_server()
        {
            // Папка приложения, как у запущенного exe, с разделителем в конце: FileExt дописывает к ней имя файла
            // (домен тестов под Mono даёт её без разделителя)
            var domain = AppDomain.CreateDomain("Updater", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            });
            try
            {
                // DoCallBack needs a delegate without instance state, so UpdateJob is static and
                // does all its setup inside the new domain.
                domain.DoCallBack(UpdateJob);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void UpdateJob()
        {
            // A unique name keeps the temporary and client folders of separate runs apart.
            var app = "UpdateJob" + Guid.NewGuid().ToString("N");
            var served = Path.Combine(Path.GetTempPath(), app);
            var client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, app);
            // The served root holds a folder with the same name as the client folder, so
            // GetFileInfo returns names such as "{app}\sub\big.bin". Appended to the application
            // base, these land in the client folder.
            Directory.CreateDirectory(Path.Combine(served, app, "sub"));
            Directory.CreateDirectory(client);
            // 150000 bytes take three GetFile calls of 64 KiB: 65536 + 65536 + 18928.
            var big = new byte[150000];
            new Random(1).NextBytes(big);
            File.WriteAllBytes(Path.Combine(served, app, "sub", "big.bin"), big);
            File.WriteAllText(Path.Combine(served, app, "same.txt"), "same");
            File.WriteAllText(Path.Combine(client, "same.txt"), "same");
            File.WriteAllText(Path.Combine(served, app, "App.exe"), "new exe");
            File.WriteAllText(Path.Combine(client, "App.exe"), "old exe");

            var config = new Config("AppSettings");
            var host = stub::UpdaterServer.UpdaterServer.Open(served, config.AppSettings.AppName, config.AppSettings.ServerAddress);
            try
            {
                var factory = new ChannelFactory<IUpdaterServer>("Updater");
                // The address follows the stub's pattern,
                // {scheme}://{ServerAddress}/UpdaterServer/{AppName}, replacing whatever the
                // "Updater" endpoint config holds.
                factory.Endpoint.Address = new EndpointAddress(string.Format("{0}://{1}/UpdaterServer/{2}", factory.Endpoint.Binding.Scheme, config.AppSettings.ServerAddress, config.AppSettings.AppName));
                var serviceClient = factory.CreateChannel();

                // total starts at -1, so the assertion fails if the progress callback never
                // reports a total through p == 0.
                long total = -1, progress = 0;
                var fetched = new List<string>();
                FileExt.UpdateFile(serviceClient.GetFileInfo("*"), (p, state) =>
                {
                    if (p == 0) total = (long)state;
                    if (p > 0) progress += p;
                }, (name, position) =>
                {
                    fetched.Add(name);
                    return serviceClient.GetFile(name, position);
                });
                factory.Close();

                Assert.Equal(big, File.ReadAllBytes(Path.Combine(client, "sub", "big.bin")));
                Assert.Equal("new exe", File.ReadAllText(Path.Combine(client, "App.exe")));
                // 150000 + 4 ("same") + 7 ("new exe") = 150011, so the total also counts same.txt,
                // which is never fetched.
                Assert.Equal(big.Length + 4 + 7, total);
                Assert.Equal(total, progress);
                Assert.DoesNotContain(fetched, n => n.EndsWith("same.txt"));
                // The executable must be downloaded after every other file.
                Assert.EndsWith(".exe", fetched.Last());
            }
            finally
            {
                host.Close();
                Directory.Delete(served, true);
                Directory.Delete(client, true);
            }
        }
    }
}
