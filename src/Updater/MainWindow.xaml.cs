/*
 * Runs the update behind a window. On load a BackgroundWorker fetches the server's file manifest
 * and passes it to FileExt.UpdateFile, with the WCF client's GetFile as the chunk source. It then
 * starts the configured application and closes the window. The service address is built from the
 * binding's scheme plus ServerAddress and AppName from configuration. Worker progress codes drive
 * the UI: -1 shows text and hides the bar, 0 resets the bar's maximum, and other values add bytes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MyLibrary;

namespace Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        static string text_autoUpdate;

        static string text_updateClient;

        static string text_runClient;

        static string text_error;

        static string text_unhandledError;

        static MainWindow()
        {
            // The same "ru" culture test as in FileExt picks the message language.
            if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower().Contains("ru"))
            {
                text_autoUpdate = "автоматическое обновление";
                text_updateClient = "Обновление приложения...";
                text_runClient = "Запуск приложения...";
                text_error = "Ошибка обновления:\n{0}";
                text_unhandledError = "Неизвестная ошибка. Пришлите файл \"Exception.txt\" разработчику.";
            }
            else
            {
                text_autoUpdate = "auto update";
                text_updateClient = "Update the apps...";
                text_runClient = "Run apps...";
                text_error = "Error updating:\n{0}";
                text_unhandledError = "Unknown error. Please send the file \"Exception.txt\" the developer.";
            }
        }

        Config _Config = new Config("AppSettings");

        IUpdaterServer _ServiceClient;

        BackgroundWorker _BackgroundWorker = new BackgroundWorker();

        public MainWindow()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            var factory = new ChannelFactory<IUpdaterServer>("Updater");
            factory.Endpoint.Address = new EndpointAddress(string.Format("{0}://{1}/UpdaterServer/{2}", factory.Endpoint.Binding.Scheme, _Config.AppSettings.ServerAddress, _Config.AppSettings.AppName));
            _ServiceClient = factory.CreateChannel();

            InitializeComponent();

            Header.Text = _Config.AppSettings.Header;
            autoUpdateTB.Text = text_autoUpdate;

            _BackgroundWorker.WorkerReportsProgress = true;
            _BackgroundWorker.DoWork += _BackgroundWorker_DoWork;
            _BackgroundWorker.ProgressChanged += _BackgroundWorker_ProgressChanged;
            _BackgroundWorker.RunWorkerCompleted += _BackgroundWorker_RunWorkerCompleted;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _BackgroundWorker.RunWorkerAsync();
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The relative name resolves against the current directory, not the application's base
            // directory.
            File.WriteAllText("Exception.txt", e.ExceptionObject.ToString());
            MessageBox.Show(text_unhandledError);
        }

        void _BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs off the UI thread, so every UI change goes through ReportProgress, which
            // raises ProgressChanged on the UI thread.
            _BackgroundWorker.ReportProgress(-1, text_updateClient);

            Thread.Sleep(1000);

            // Any exception here, including the delete timeout, ends DoWork and arrives as e.Error
            // in RunWorkerCompleted, so the application is not launched.
            FileExt.UpdateFile(_ServiceClient.GetFileInfo("*"), _BackgroundWorker.ReportProgress, _ServiceClient.GetFile);

            _BackgroundWorker.ReportProgress(-1, text_runClient);
            Thread.Sleep(1000);
            // Запускаем загруженную версию клиента
            Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _Config.AppSettings.AppName));

        }

        void _BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The window closes whether or not the update failed.
            if (e.Error != null)
            {
                MessageBox.Show(string.Format(text_error, e.Error.Message));
            }
            Close();
        }


        void _BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.ProgressPercentage)
            {
                case -1:
                    MessageTextBlock.Text = e.UserState.ToString();
                    progress.Visibility = Visibility.Hidden;
                    break;
                case 0:
                    progress.Value = 0;
                    // UserState is the boxed long from the Sum in FileExt, and the ?? 0L keeps a
                    // null state from failing the unboxing.
                    progress.Maximum = (long)(e.UserState ?? 0L);
                    progress.Visibility = Visibility.Visible;
                    break;
                default:
                    // Positive values are byte counts, not percentages, and they add up toward
                    // Maximum.
                    progress.Value += e.ProgressPercentage;
                    break;
            }
        }


    }

}
