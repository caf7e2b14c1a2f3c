using System;
using System.Collections.Generic;
using System.Threading;
using InstInterface.InstallerActions;
using System.IO;
using System.Drawing;

namespace InstInterface
{
    public abstract class ProductInstallInstructionBase : IProductInstallInstruction, IComparable
    {
        /// <summary>
        /// Выполняемое действие
        /// </summary>
        protected int actionNumber = 0;

        /// <summary>
        /// Дополнительное время к действиям
        /// </summary>
        protected int percens = 0;

        /// <summary>
        /// Действия для установщика
        /// </summary>
        protected List<InstallerAction> actions;

        /// <summary>
        /// Ярлыки для установки продукта
        /// </summary>
        protected List<ProductShortcut> shortcuts;

        /// <summary>
        /// Лицензии
        /// </summary>
        protected List<ILicense> licenses;

        /// <summary>
        /// Внутренние параметры, задаваемые продуктом
        /// </summary>
        protected Dictionary<string, string> customParams;

        /// <summary>
        /// Интерфейс крупнуровневого процесса установки
        /// </summary>
        IProductInstallInstructionProcessor m_InstructionProcessor;

        /// <summary>
        /// Флаг, отссылающий к программным файлам продукта, что надо их все перезаписать
        /// </summary>
        bool needUninstallProgramFiles = false;

        /// <summary>
        /// Флаг, отссылающий к файлам продукта для пользователя, что надо их все перезаписать
        /// </summary>
        bool needUninstallUserFiles = false;

        /// <summary>
        /// Обновляемый продукт
        /// </summary>
        ProductDescription m_UpdatedProduct;

        /// <summary>
        /// Флаг, отссылающий к старым настройкам продукта, что надо их загрузить из старого путя установки
        /// </summary>
        bool needImportOldSettings = false;
        
        /// <summary>
        /// Флаг, отссылающий к обновлению только старой версии продукта
        /// </summary>
        bool needOnlyUpdateOldVersion = false;

        /// <summary>
        /// Статус инструкции
        /// </summary>
        ProductInstructionStatusEnum m_Status;

        /// <summary>
        /// Описание продукта, который обрабатывается инструкцией
        /// </summary>
        public abstract ProductDescription ProductDescription { get; }

        /// <summary>
        /// Путь до пользовательский данных, связанных с данным продуктом
        /// </summary>
        public abstract string ProductAppDataPath { get; }

        /// <summary>
        /// Получить перечень требований для данного продукта
        /// </summary>
        public abstract List<Requirements.ProductRequirement> GetRequirements();

        /// <summary>
        /// Действия для установки
        /// </summary>
        protected abstract List<InstallerAction> InstallActions();

        /// <summary>
        /// Действия для удаления
        /// </summary>
        protected abstract List<InstallerAction> UninstallActions();
    
        /// <summary>
        /// Действия для обновления
        /// </summary>
        protected abstract List<InstallerAction> UpdateActions();
    
        /// <summary>
        /// Получить список ярлыков для установки
        /// </summary>
        protected abstract List<ProductShortcut> GetShortcuts();

        /// <summary>
        /// Получить информацию о том, что надо запустить после завершения операций
        /// </summary>
        public abstract RunAfterProcessDesc GetRunAfterProcess();

        /// <summary>
        /// Интерфейс крупнуровневого процесса установки
        /// </summary>
        public IProductInstallInstructionProcessor InstructionProcessor
        {
            get { return m_InstructionProcessor; }
            set { m_InstructionProcessor = value; }
        }

        /// <summary>
        /// Лицензии
        /// </summary>
        public List<ILicense> Licenses
        {
            get { return licenses; }
        }

        /// <summary>
        /// Флаг, отссылающий к программным файлам продукта, что надо их все удалить при деинсталлировании
        /// </summary>
        public bool UninstallIsDeleteFromProgramFiles
        {
            get { return needUninstallProgramFiles; }
            set { needUninstallProgramFiles = value; }
        }

        /// <summary>
        /// Флаг, отссылающий к пользовательским файлам продукта, что надо их все удалить при деинсталлировании
        /// </summary>
        public bool UninstallIsDeleteFromAppData
        {
            get { return needUninstallUserFiles; }
            set { needUninstallUserFiles = value; }
        }

        /// <summary>
        /// Путь установки
        /// </summary>
        public string InstallProductPath
        {
            get
            {
                ProductDescription prd = ProductDescription;
                return String.Format("{0}\\{1}\\{2} {3}", InstructionProcessor.InstallPath, prd.Locale, prd.Name, prd.Version);
            }
        }

        /// <summary>
        /// Ярлыки для установки
        /// </summary>
        public List<ProductShortcut> ProductShortcuts
        {
            get { return shortcuts; }
        }

        /// <summary>
        /// Обновляемый продукт
        /// </summary>
        public ProductDescription UpdatedProduct
        {
            get { return m_UpdatedProduct; }
            set { m_UpdatedProduct = value; }
        }

        /// <summary>
        /// Флаг, отссылающий к старым настройкам продукта, что надо их загрузить из старого путя установки
        /// </summary>
        public bool ImportOldSettings
        {
            get { return needImportOldSettings; }
            set { needImportOldSettings = value; }
        }

        /// <summary>
        /// Флаг, отссылающий к обновлению только старой версии продукта
        /// </summary>
        public bool OnlyUpdateOldVersion
        {
            get { return needOnlyUpdateOldVersion; }
            set { needOnlyUpdateOldVersion = value; }
        }

        /// <summary>
        /// Статус инструкции
        /// </summary>
        public ProductInstructionStatusEnum Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }

        /// <summary>
        /// Задать параметр продукту
        /// </summary>
        /// <param name="name">Название параметра</param>
        /// <param name="value">Значение параметра</param>
        public void AddCustomParam(string name, string value)
        {
            if (String.IsNullOrEmpty(name))
                return;

            if (customParams.ContainsKey(name))
                customParams[name] = value;
            else
                customParams.Add(name, value);
        }

        /// <summary>
        /// Загрузить параметр продукта
        /// </summary>
        /// <param name="name">Название параметра</param>
        public string GetCustomParam(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            if (!customParams.ContainsKey(name))
                return null;

            return customParams[name];
        }

        /// <summary>
        /// Выполнить какие-либо операции после установки продукта
        /// </summary>
        public virtual void DoCustomOperations()
        {
        }

        /// <summary>
        /// Конвертация строки Base64 в изображение
        /// </summary>
        /// <param name="base64String">Строка Base64</param>
        /// <returns>Изображение</returns>
        public Image Base64ToImage(string base64String)
        {
            // Convert Base64 String to byte[]
            byte[] imageBytes = Convert.FromBase64String(base64String);
            // The stream stays open: GDI+ reads the image from it for the image's whole life
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
            // Convert byte[] to Image
            ms.Write(imageBytes, 0, imageBytes.Length);
            Image image = Image.FromStream(ms, true);
            return image;
        }

        /// <summary>
        /// Инициализировать действия для установщика
        /// </summary>
        protected virtual void InitActions()
        {
            actions.Clear();
            if (Status == ProductInstructionStatusEnum.Install)
            {
                actions.AddRange(InstallActions());
                shortcuts.AddRange(GetShortcuts());
            }
            else if (Status == ProductInstructionStatusEnum.Uninstall)
            {
                actions.AddRange(UninstallActions());
            }
            else if (Status == ProductInstructionStatusEnum.Update)
            {
                if (UpdatedProduct.OldInstallStyle)
                {
                    InstructionProcessor.InstallPath = UpdatedProduct.InstallDir.Replace(String.Format(StringTable.GetString(4960), UpdatedProduct.Name), String.Empty);
                }
                else
                {
                    string[] pathParts = UpdatedProduct.InstallDir.Split(new string[] { StringTable.GetString(4972) }, StringSplitOptions.RemoveEmptyEntries);
                    InstructionProcessor.InstallPath = String.Join(StringTable.GetString(4972), pathParts, 0, pathParts.Length - 3);
                }
                actions.AddRange(UpdateActions());
                shortcuts.AddRange(GetShortcuts());
            }
        }

        /// <summary>
        /// Запустить выполнение инструкции, установка, обновление или удаление зависит от статуса
        /// </summary>
        public virtual void DoActions()
        {
            InstructionProcessor.ReportProgress(StringTable.GetString(4978), 0, true);
            InitActions();

            for (actionNumber = 0; actionNumber < actions.Count; actionNumber++)
            {
                actions[actionNumber].Processor = InstructionProcessor;
                actions[actionNumber].Product = this;
                actions[actionNumber].EndPercent = actionNumber < actions.Count - 1 ? actions[actionNumber + 1].StartPercent : 100;
                try
                {
                    Logger.Write(String.Format(StringTable.GetString(5032), actions[actionNumber].Name));
                    bool actionSuccess = actions[actionNumber].Do();
                    Logger.Write(String.Format(StringTable.GetString(5086), actions[actionNumber].Name, actionSuccess));
                    if (!actionSuccess)
                    {
                        if (InstructionProcessor.IsAbortedByUser)
                        {
                            InstructionProcessor.InstallProcessError(StringTable.GetString(5154));
                            return;
                        }
                        else
                        {
                            InstructionProcessor.InstallProcessError(String.Format(StringTable.GetString(5190), actions[actionNumber].Name));
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    InstructionProcessor.InstallProcessError(StringTable.GetString(5240) + ex.Message);
                    return;
                }
            }

            if (Status == ProductInstructionStatusEnum.Uninstall)
            {
                UninstallPostActions();
            }
            else
            {
                InstructionProcessor.ReportProgress(StringTable.GetString(5284), 100, true);
                try
                {
                    Thread postAction = new Thread(PostActions);
                    postAction.Start();
                    int waitSeconds = 0;
                    while (postAction.ThreadState == ThreadState.Running)
                    {
                        Thread.Sleep(1000);
                        waitSeconds++;
                        if (waitSeconds > 60)
                        {
                            postAction.Abort();
                            InstructionProcessor.ReportProgress(StringTable.GetString(5326), 100, true);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    InstructionProcessor.ReportProgress(StringTable.GetString(5402) + ex.Message, 100, true);
                }
                InstructionProcessor.ReportProgress(StringTable.GetString(5462), 100, true);
            }

            InstructionProcessor.ReportProgress(StringTable.GetString(5514), 100, true);
            Thread.Sleep(1000);
            InstructionProcessor.InstallProcessDone(true);
        }

        /// <summary>
        /// Откатить выполненные действия
        /// </summary>
        public virtual void RollbackActions()
        {
            for (int rollbackNumber = actionNumber; rollbackNumber >= 0; rollbackNumber--)
            {
                try
                {
                    Logger.Write(String.Format(StringTable.GetString(5564), actions[rollbackNumber].Name));
                    actions[rollbackNumber].Undo();
                }
                catch (Exception ex)
                {
                    Logger.Write(StringTable.GetString(5622) + ex, Logger.MessageStatus.Warning);
                }
            }
            InstructionProcessor.ReportProgress(StringTable.GetString(5698), 0, true);
            Thread.Sleep(1000);
            InstructionProcessor.InstallProcessDone(false);
        }

        /// <summary>
        /// Действия после установки или обновления
        /// </summary>
        public virtual void PostActions()
        {
        }

        /// <summary>
        /// Действия после удаления продукта
        /// </summary>
        public void UninstallPostActions()
        {
            Logger.Write(StringTable.GetString(5744) + UninstallIsDeleteFromProgramFiles.ToString());
            if (UninstallIsDeleteFromProgramFiles)
            {
                try
                {
                    Directory.Delete(String.Format(StringTable.GetString(5806), InstructionProcessor.ChosenPath, ProductDescription.Locale, ProductDescription.Name, ProductDescription.Version), true);
                    Logger.Write(StringTable.GetString(5840));
                }
                catch (Exception ex)
                {
                    Logger.Write(StringTable.GetString(5916) + ex, Logger.MessageStatus.Warning);
                }
            }

            Logger.Write(StringTable.GetString(5990) + UninstallIsDeleteFromAppData.ToString());
            if (UninstallIsDeleteFromAppData)
            {
                try
                {
                    Logger.Write(StringTable.GetString(6040) + ProductAppDataPath);
                    string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (!String.IsNullOrEmpty(ProductAppDataPath))
                    {
                        Directory.Delete(Path.Combine(appDataPath, ProductAppDataPath), true);
                        Logger.Write(StringTable.GetString(6078));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(StringTable.GetString(6148) + ex, Logger.MessageStatus.Warning);
                }
            }
        }

        protected ProductInstallInstructionBase()
        {
            actions = new List<InstallerAction>();
            shortcuts = new List<ProductShortcut>();
            licenses = new List<ILicense>();
            customParams = new Dictionary<string, string>();
        }

        public int CompareTo(object obj)
        {
            IProductInstallInstruction instruction = obj as IProductInstallInstruction;
            if (instruction == null)
                return -1;
            return ProductDescription.TypeID.CompareTo(instruction.ProductDescription.TypeID);
        }
    }
}
