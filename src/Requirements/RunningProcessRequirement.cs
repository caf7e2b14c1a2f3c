using System;
using System.Diagnostics;

namespace InstInterface.Requirements
{
    /// <summary>
    /// Представляет информацию о требовании работающего процесса 
    /// при установке/обновлении продукта
    /// </summary>
    public class RunningProcessRequirement : ProductRequirement
    {
        /// <summary>
        /// Имя процесса необходимое для запуска инсталлятора
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// Имя требования
        /// </summary>
        public override string Name
        {
            get { return String.Format("Проверка на работающий процесс {0}", this.ProcessName); }
        }

        /// <summary>
        /// Проверка отсутствия процесса в системе
        /// </summary>
        public override void Define()
        {
            try
            {
                // Satisfied only when no running process has ProcessName, compared
                // case-insensitively; processes with an empty name never count as a match.
                isAvailable = DotNet4Replacement.Linq.All<Process>(Process.GetProcesses(), new DotNet4Replacement.Func<Process, bool>((f) => String.IsNullOrEmpty(f.ProcessName) || !String.Equals(f.ProcessName, ProcessName, StringComparison.InvariantCultureIgnoreCase)));
                Logger.Write("При проверке " + Name + ": " + isAvailable.ToString());
            }
            catch(Exception ex)
            {
                // A failure is only logged as a warning; isAvailable is not assigned here and
                // keeps its earlier value.
                Logger.Write("При проверке " + Name + ": " + ex, Logger.MessageStatus.Warning);
            }
        }
    }
}
