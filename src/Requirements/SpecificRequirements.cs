/*
 * Holds two installer requirement checks. Each one's Define sets the inherited flags isAvailable,
 * isWarning, WarningText and BreakProccess. The disk check compares free space on the drive of the
 * temp folder with NeedFreeMemory in megabytes; when space is short it blocks the process. The
 * process check only adds a warning. Both log exceptions as warnings instead of rethrowing, so the
 * flags keep their earlier values when a step fails.
 */
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System;
using System.Diagnostics;

namespace InstInterface.Requirements
{
    /// <summary>
    /// Свободное место на диске.
    /// </summary>
    public class AmountOfFreeMemoryRequirement : ProductRequirement
    {

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Свободное место на диске"; }
        }

        /// <summary>
        /// Необходимое значение свободного места на диске.
        /// </summary>
        public int NeedFreeMemory { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Define()
        {
            try
            {
                Int64 m = 0;

                // Takes the text before the first ":\", so a temp path under drive C yields "C",
                // which DriveInfo accepts.
                string driveLetter = Path.GetTempPath().Split(new string[] { @":\" }, StringSplitOptions.RemoveEmptyEntries)[0];

                // Dividing by 1048576 gives whole mebibytes: 5368709120 bytes becomes 5120.
                m = new DriveInfo(driveLetter).AvailableFreeSpace / 1048576;
                
                
                // Equal values fail too: with NeedFreeMemory 5120 and m 5120, the requirement is
                // unavailable.
                if (NeedFreeMemory >= m)
                {
                    this.isAvailable = false;
                    this.WarningText = string.Format("На диске {0} мало места.", driveLetter.ToUpper());
                    this.isWarning = true;
                    this.BreakProccess = true;
                }
                else
                {
                    this.isAvailable = true;
                    this.isWarning = false;
                    this.BreakProccess = false;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка. " + this.Name + ". " + e, Logger.MessageStatus.Warning);
            }
        }
    }

    public class BitGuardWarningRequirement : ProductRequirement
    {
        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Bit-Guard"; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Define()
        {
            try
            {
                var processes = DotNet4Replacement.Linq.ToList(Process.GetProcesses());

                // Names are compared case-insensitively, and processes with empty names are
                // skipped.
                if (processes.Find(item => !string.IsNullOrEmpty(item.ProcessName) && item.ProcessName.ToLowerInvariant() == "WinUACxmxmx".ToLowerInvariant()) != null)
                {
                    this.WarningText = "Рекомендуется отключить Bit-Guard.";
                    this.isWarning = true;
                }

                // A match only warns; availability is true either way, and isWarning is never
                // cleared here.
                this.isAvailable = true;
                Logger.Write("Ошибка. " + this.Name + ". " + this.isAvailable.ToString());
                
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка. " + this.Name + ". " + e, Logger.MessageStatus.Warning);
            }
        }
    }
}
