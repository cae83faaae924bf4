// Заглушка сервера обновлений (stand-in for the update server, which is another program that we don't have).
// Отдаёт файлы одной папки по контракту IUpdaterServer.
// Запуск: UpdaterServer.exe <folder> <AppName> [ServerAddress]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MyLibrary;
using Updater;

namespace UpdaterServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdaterServer : IUpdaterServer
    {
        /// <summary>
        /// Размер части файла, отдаваемой за один вызов GetFile
        /// </summary>
        const int ChunkSize = 64 * 1024;

        string _Folder;

        public UpdaterServer(string folder)
        {
            _Folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public Dictionary<string, KeyValuePair<long, string>> GetFileInfo(string searchPattern)
        {
            return Directory.GetFiles(_Folder, searchPattern, SearchOption.AllDirectories).ToDictionary(
                f => f.Substring(_Folder.Length),
                f => new KeyValuePair<long, string>(new FileInfo(f).Length, Crypto.Md5Hex(f)));
        }

        public byte[] GetFile(string fileName, long position)
        {
            using (var fs = new FileStream(Path.Combine(_Folder, fileName), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Position = position;
                var data = new byte[ChunkSize];
                Array.Resize(ref data, fs.Read(data, 0, data.Length));
                return data;
            }
        }

        public bool CheckVersion(string clientVersion)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Открытие сервера по адресу http://{serverAddress}/UpdaterServer/{appName}
        /// </summary>
        public static ServiceHost Open(string folder, string appName, string serverAddress)
        {
            var host = new ServiceHost(new UpdaterServer(folder),
                new Uri(string.Format("http://{0}/UpdaterServer/{1}", serverAddress, appName)));
            host.AddServiceEndpoint(typeof(IUpdaterServer), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var serverAddress = args.Length > 2 ? args[2] : "localhost:6666";
            var host = Open(args[0], args[1], serverAddress);
            Console.WriteLine("Serving {0} at http://{1}/UpdaterServer/{2}, Enter to stop", args[0], serverAddress, args[1]);
            // Без консоли (stdin закрыт) работает до остановки процесса
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }
    }
}
