using System;
using System.Collections.Generic;
using System.IO;
using InstResources;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// <see cref="InstallerAction"/>
    /// Zapisuje wskazany plik do systemu plików.
    /// </summary>
    public class SaveFileFromResourceAction:InstallerAction
    {
        /// <summary>
        /// <see cref="ResourceName"/>
        /// </summary>
        private string _resourceName;
        /// <summary>
        /// <see cref="FilePath"/>
        /// </summary>
        private string _filePath;
        /// <summary>
        /// <see cref="NeedRegister"/>
        /// </summary>
        private bool _needRegister;

        /// <summary>
        /// <see cref="InstallerAction.Name"/>
        /// </summary>
        public override string Name
        {
            get { return "SaveFileFromResourceAction"; }
        }
        /// <summary>
        /// Nazwa zasobu, który będzie zapisany
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }
        /// <summary>
        /// Ścieżka do systemowego pliku, który zostanie utworzony
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }
        /// <summary>
        /// Czy plik będzie zarejestrowany po tworzeniu
        /// </summary>
        public bool NeedRegister
        {
            get { return _needRegister; }
            set { _needRegister = value; }
        }

        /// <summary>
        /// <see cref="InstallerAction.Do"/>
        /// </summary>
        public override bool Do()
        {
            bool result;
            try
            {
                byte[] fileBytes = ResourcesProvider.GetResource(ResourceName);
                // This creates the file or overwrites an existing one; a missing target directory
                // throws and ends in the catch below.
                File.WriteAllBytes(FilePath, fileBytes);
                if (NeedRegister)
                {
                    result = RegisterFiles(new List<FileSystemInfo>() { new FileInfo(FilePath) }, EndPercent, EndPercent);
                }
                else result = true;
            }
            catch (Exception ex)
            {
                // The full exception, with its stack trace, goes to the log, while the processor
                // only gets the message, and only when one is attached.
                Logger.Write(String.Format("[{0}] {1}", Name, ex), Logger.MessageStatus.Error);
                if (Processor != null)
                    Processor.InstallProcessError(String.Format("[{0}] {1}", Name, ex.Message));
                // Any failure reading the resource, writing the file or registering it is reported
                // as false rather than thrown.
                result = false;
            }

            return result;
        }
        /// <summary>
        /// <see cref="InstallerAction.Undo"/>
        /// </summary>
        public override void Undo()
        {
            try
            {
                // File.Delete does not throw when the file is already gone. Undo swallows every
                // exception, so it never throws to its caller.
                File.Delete(FilePath);
                UnRegisterFiles(new List<FileSystemInfo>() {new FileInfo(FilePath)});
            }
            catch (Exception)
            {

            }
        }
    }
}
