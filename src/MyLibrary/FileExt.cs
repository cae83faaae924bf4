/*
 * Brings the application folder in line with a manifest that maps relative file names to a size
 * and an MD5 hex checksum. UpdateFile announces the total size, runs every entry through
 * UpdateItem and holds back names ending in ".exe" until all other files are done. UpdateItem
 * keeps each path inside the base directory and skips files whose checksum matches. Any other file
 * is deleted and downloaded again in chunks from the caller's fetch delegate. The report delegate
 * receives -1 with status text, 0 with the total, and positive byte increments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace MyLibrary
{
    public static class FileExt
    {
        /// <summary>
        /// Returns false with the caught exception instead of throwing, which lets UpdateItem retry
        /// a locked file.
        /// </summary>
        public static bool TryFileDelete(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                System.IO.File.Delete(fileName);
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }

            return true;
        }

        static string text_updateFile;

        static FileExt()
        {
            // A culture name such as "ru-RU" selects Russian text; any name without "ru" gets
            // English.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("ru"))
            {
                text_updateFile = "Обновление файлов...";

            }
            else
            {
                text_updateFile = "Updating files...";
            }
        }

        public static void UpdateFile(
            Dictionary<string, KeyValuePair<long, string>> result, 
            ReportProgressDelegate reportProgressDelegate,
            UpdateFileDelegate updateFileDelegate)
        {

            reportProgressDelegate(-1, text_updateFile);

            // Sizes are summed as long; code 0 with the total as state tells the receiver to reset
            // its progress range.
            reportProgressDelegate(0, result.Values.Sum(p => p.Key));

            Thread.Sleep(1000);

            var updateUpdater = new Dictionary<string, KeyValuePair<long, string>>();


            foreach (var item in result)
            {
                // The test is case-sensitive, so "App.exe" is deferred but "App.EXE" is updated in
                // the first pass.
                if (item.Key.EndsWith(".exe"))
                {
                    updateUpdater.Add(item.Key, item.Value);
                    continue;
                }

                UpdateItem(item, reportProgressDelegate, updateFileDelegate);
            }

            // Обновление запушенного приложения
            foreach (var item in updateUpdater)
            {
                UpdateItem(item, reportProgressDelegate, updateFileDelegate);
            }

        }

        static private void UpdateItem(
            KeyValuePair<string, KeyValuePair<long, string>> item, 
            ReportProgressDelegate reportProgressDelegate,
            UpdateFileDelegate updateFileDelegate)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Keys are appended straight to BaseDirectory, so "lib\a.dll" becomes
            // "<base>lib\a.dll"; GetFullPath then resolves any ".." before the containment check.
            sb.Append(AppDomain.CurrentDomain.BaseDirectory);
            sb.Append(item.Key);

            var fileName = Path.GetFullPath(sb.ToString());

            if (!IsInsideDirectory(fileName, AppDomain.CurrentDomain.BaseDirectory))
                throw new InvalidDataException("File name is outside the application folder: " + item.Key);

            // Если не совпадает контрольная сумма
            if (item.Value.Value != Crypto.Md5Hex(fileName))
            {
                // Удаляю файл и перезаписываю с сервера
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                Exception exception;
                // Ждём минуту, пока файл не освободят (например, закроют приложение), затем ошибка
                int attempts = 0;
                // Each failed attempt reports its message as status text; deleting a file that
                // does not exist does not throw, so new files pass on the first try.
                while (!TryFileDelete(fileName, out exception))
                {
                    if (++attempts == 60)
                        throw exception;
                    reportProgressDelegate(-1, exception.Message);

                    Thread.Sleep(1000);
                }
                // Обновление файла на клиенте
                using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                {
                    // Указывается количество считываемых байт
                    bool isEnd = false;
                                            
                    while (!isEnd)
                    {
                        // Получение байт
                        var data = updateFileDelegate(item.Key, fs.Position);
                        fs.Write(data, 0, data.Length);
                        isEnd = data.Length == 0;
                        if (!isEnd)
                        {
                            reportProgressDelegate(data.Length, null);
                        }

                    }

                }

            }
            else
            {
                // An unchanged file still advances the bar by its manifest size, so the bar
                // reaches the announced total.
                reportProgressDelegate((int)item.Value.Key, null);
            }
        }

        static private bool IsInsideDirectory(string fullPath, string directory)
        {
            var baseDirectory = Path.GetFullPath(directory);
            // The trailing separator stops a sibling such as "appX" from matching base "app"; the
            // length test rejects the base folder itself.
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDirectory += Path.DirectorySeparatorChar;

            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase)
                && fullPath.Length > baseDirectory.Length;
        }

    }

    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public delegate byte[] UpdateFileDelegate(string fileName, long position);
}
