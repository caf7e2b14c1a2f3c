/*
 * Writes a byte array to a path as one installer step and deletes that file on rollback. On error,
 * Do logs the full exception, passes only its message to Processor when one is set, and returns
 * false.
 */
using System;
using System.IO;

namespace InstInterface.InstallerActions
{
    public class SaveFileAction : InstallerAction
    {
        private string _savePath;
        private byte[] _fileContent;

        /// <summary>
        /// Путь по которому нужно сохранить файл.
        /// </summary>
        public string SavePath { get => _savePath; set => _savePath = value; }
        /// <summary>
        /// Содержание сохраняемого файла.
        /// </summary>
        public byte[] FileContent { get => _fileContent; set => _fileContent = value; }

        public override string Name => "Сохранение файла";
        /// <summary>
        /// Записывает файл на диск.
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            try
            {
                // Creates the file or replaces its whole content; the target folder must already
                // exist.
                File.WriteAllBytes(SavePath, FileContent);
                return true;
            }
            catch(Exception exc)
            {
                Logger.Write($"Действие {Name} завершилось ошибкой: {exc}", Logger.MessageStatus.Error);
                Processor?.InstallProcessError($"Действие {Name} завершилось ошибкой: {exc.Message}");
                return false;
            }
        }

        /// <summary>
        /// Удаляет файл с диска.
        /// </summary>
        public override void Undo()
        {
            try
            {
                // Errors are swallowed so Undo never throws; File.Delete does not fail when the
                // file is already absent.
                File.Delete(SavePath);
            }
            catch(Exception)
            {

            }
        }
    }
}
