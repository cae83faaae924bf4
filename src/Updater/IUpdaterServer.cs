using System.Collections.Generic;
using System.ServiceModel;

namespace Updater
{
    /// <summary>
    /// Сервер для обновления приложения
    /// </summary>
    [ServiceContract]
    public interface IUpdaterServer
    {
        /// <summary>
        /// Получение дерева с именами файлов по запрашиваемому пути, списка файлов, и контрольных сумм
        /// </summary>
        [OperationContract]
        Dictionary<string, KeyValuePair<long, string>> GetFileInfo(string searchPattern);

        /// <summary>
        /// Загрузка части файла с указанной позиции
        /// </summary>
        [OperationContract]
        byte[] GetFile(string fileName, long position);

        /// <summary>
        /// Проверка версии. Необходимо обновить приложение или нет
        /// </summary>
        [OperationContract]
        bool CheckVersion(string clientVersion);
    }

}
