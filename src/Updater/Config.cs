using System.Configuration;

namespace Updater
{
    /// <summary>
    /// Сохранение и загрузка настроек
    /// </summary>
    public class Config
    {
        private string _Section;
        private System.Configuration.Configuration _config;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="section">Секция сохранения и чтения настроек</param>
        public Config(string section)
        {
            _Section = section;
            // ConfigurationUserLevel.None opens the configuration file beside the executable, not
            // a per-user file.
            _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Настройки приложения
        /// </summary>
        public AppSettings AppSettings
        {
            // Returns null if the section is not declared. The cast throws if it is declared with
            // another type.
            get => (AppSettings)_config.GetSection(_Section);
        }

        /// <summary>
        /// Сохранение настроек приложения
        /// </summary>
        public void Save()
        {
            // Full mode writes every property, including ones still at their default value.
            _config.Save(ConfigurationSaveMode.Full);
        }

    }

    /// <summary>
    /// Настройки приложения
    /// </summary>
    public class AppSettings : ConfigurationSection
    {
        /// <summary>
        /// Заголовок очна
        /// </summary>
        [ConfigurationProperty("Header", DefaultValue = "", IsRequired = true)]
        public string Header
        {
            get{ return (string)this["Header"]; }
            set{ this["Header"] = value; }
        }

        /// <summary>
        /// Приложение для обновления
        /// </summary>
        [ConfigurationProperty("AppName", DefaultValue = "", IsRequired = true)]
        public string AppName
        {
            get{ return (string)this["AppName"]; }
            set{ this["AppName"] = value; }
        }

        /// <summary>
        /// Адрес сервера
        /// </summary>
        [ConfigurationProperty("ServerAddress", DefaultValue = "localhost:6666", IsRequired = true)]
        public string ServerAddress
        {
            // The default holds only host and port. MainWindow adds the scheme and path around it.
            get { return (string)this["ServerAddress"]; }
            set { this["ServerAddress"] = value; }
        }

    }
}
