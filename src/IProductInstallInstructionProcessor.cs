/*
 * Defines the installer host that instructions report to: install and chosen paths, a user-abort
 * flag, progress and error reports, and a final success signal.
 */
using System;
using InstInterface;

namespace InstInterface
{
    public interface IProductInstallInstructionProcessor
    {
        String InstallPath { set; get; }

        String ChosenPath { set; get; }
        bool IsAbortedByUser { set; get; }

        /// <summary>
        /// writeToLog defaults to true, so progress is logged unless the caller passes false.
        /// </summary>
        void ReportProgress(String operationName, int progressState, Boolean writeToLog = true);
        void InstallProcessError(String errorMessage);

        void InstallProcessDone(bool isSuccess);
    }
}
