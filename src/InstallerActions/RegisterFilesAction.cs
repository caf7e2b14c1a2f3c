/*
 * Records FileList through the base RegisterFiles, which appends each path and a folder-or-file
 * marker to a list file named in the current user's registry; Undo removes those entries again
 * through UnRegisterFiles.
 */
using System;
using System.IO;
using System.Collections.Generic;
using InstResources;
using InstInterface;
using Microsoft.Win32;

namespace InstInterface.InstallerActions
{
    public class RegisterFilesAction : InstallerAction
    {
        /// <summary>
        /// When null, Do writes no entries yet still returns true.
        /// </summary>
        List<FileSystemInfo> fileList;
        String name = "Register Files";

        public override string Name
        {
            get { return name; }
        }

        public List<FileSystemInfo> FileList
        {
            get { return fileList; }
            set { fileList = value; }
        }

        public override bool Do()
        {
            return RegisterFiles(this.FileList, this.StartPercent, this.StartPercent);
        }

        public override void Undo()
        {
            UnRegisterFiles(FileList);
        }

    }
}
