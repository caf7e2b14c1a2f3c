/*
 * Copies one file from FilePath to CopyFilePath as an installer step and reports progress at the
 * action's start and end percentages; Undo reverses the step by deleting the destination file.
 */
using System;

namespace InstInterface.InstallerActions
{
    public class CopyFileAction : InstallerAction
    {
        private string _filePath;
        private string _copyFilePath;

        public override string Name
        {
            get
            {
                return "Đang coppy...";
            }
        }

        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            set
            {
                this._filePath = value;
            }
        }

        public string CopyFilePath
        {
            get
            {
                return this._copyFilePath;
            }
            set
            {
                this._copyFilePath = value;
            }
        }

        public override bool Do()
        {
            try
            {
                base.Processor.ReportProgress("Coppy đối tác file...", base.StartPercent, true);
                // The third argument lets the copy replace a file already at CopyFilePath instead
                // of failing.
                System.IO.File.Copy(this.FilePath, this.CopyFilePath, true);
                base.Processor.ReportProgress("Copy file ... done!", base.EndPercent, true);
                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a missing source or an unwritable destination, is logged
                // with the full exception while the processor receives only the message text;
                // returning false marks the step as failed to the caller.
                Logger.Write(string.Format("Unable to do action {0} Exception = {1}", this.Name, ex), Logger.MessageStatus.Error);
                if (base.Processor != null)
                {
                    base.Processor.InstallProcessError(string.Format("Unable to do action {0} Exception = {1}", this.Name, ex.Message));
                }
                return false;
            }
        }

        public override void Undo()
        {
            try
            {
                // Errors while deleting, such as a destination that is already gone or is locked,
                // are ignored so that the undo still reports completion.
                System.IO.File.Delete(this.CopyFilePath);
            }
            catch (System.Exception)
            {
            }
            base.Processor.ReportProgress("Undo - Copy file Completed!", base.StartPercent, true);
        }
    }
}
