/*
 * Creates Windows shortcut (.lnk) files through the WSH COM library, either on the desktop or in a
 * manufacturer-and-product folder under the Start menu programs folder. Every shortcut file
 * written, and every folder this action creates, is recorded in one shared list. Undo works only
 * from that list, so it can remove only what a prior Do recorded. It deletes the recorded files
 * first and then the folders, in the order they were added. Errors in Do are logged and turn the
 * result into false, while errors in Undo are logged per item without stopping the remaining
 * deletions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace InstInterface.InstallerActions
{
    public class CreateShortcutsAction : InstallerAction
    {
        /// <summary>
        /// Only state shared by Do and Undo; the order of directory entries decides the order in
        /// which Undo deletes them.
        /// </summary>
        private readonly List<FileSystemInfo> _fileList = new List<FileSystemInfo>();

        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Создание ярлыков"; }
        }

        public List<FileSystemInfo> FileList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _fileList; }
        }

        /// <summary>
        /// When null, Do creates nothing and reports success.
        /// </summary>
        public List<ProductShortcut> ShortcutsForCreate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Do()
        {
            try
            {
                if (ShortcutsForCreate == null)
                    return true;

                foreach (ProductShortcut shortcut in ShortcutsForCreate)
                {
                    if (shortcut.Destination == ShortcutDestinationEnum.Desctop)
                    {
                        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        IWshShell desktopShell = new WshShellClass();
                        // For example, a shortcut named "App" becomes Desktop\App.lnk.
                        string desktopShortcutPath = desktopPath + '\\' + shortcut.Name + ".lnk";
                        IWshShortcut desktopShortcut = (IWshShortcut)desktopShell.CreateShortcut(desktopShortcutPath);
                        desktopShortcut.TargetPath = shortcut.TargetPath;
                        // In WSH, a window style of 1 opens the target in a normal window.
                        desktopShortcut.WindowStyle = 1;
                        desktopShortcut.IconLocation = shortcut.IconLocation;
                        // The working directory is the folder that contains the target.
                        desktopShortcut.WorkingDirectory = Path.GetDirectoryName(shortcut.TargetPath);
                        desktopShortcut.Save();
                        _fileList.Add(new FileInfo(desktopShortcutPath));
                    }

                    if (shortcut.Destination != ShortcutDestinationEnum.ProgramsMenu)
                        continue;

                    string manufacturerFolder = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + '\\' + Product.ProductDescription.Manufacturer;
                    string menuFolder = manufacturerFolder + '\\' + Product.ProductDescription.Name + '\\';
                    // An existing menu folder is not recorded, so Undo leaves it in place.
                    if (!Directory.Exists(menuFolder))
                    {
                        // This is checked before CreateDirectory, which would create the
                        // manufacturer folder as well; the folder is recorded only if this call
                        // brought it into being.
                        bool manufacturerFolderCreated = !Directory.Exists(manufacturerFolder);
                        Directory.CreateDirectory(menuFolder);
                        // The inner product folder is added before its parent so that Undo empties
                        // and removes it first.
                        _fileList.Add(new DirectoryInfo(menuFolder));
                        if (manufacturerFolderCreated)
                            _fileList.Add(new DirectoryInfo(manufacturerFolder));
                    }

                    WshShellClass menuShell = new WshShellClass();
                    string menuShortcutPath = menuFolder + '\\' + shortcut.Name + ".lnk";
                    IWshShortcut menuShortcut = (IWshShortcut)menuShell.CreateShortcut(menuShortcutPath);
                    menuShortcut.TargetPath = shortcut.TargetPath;
                    menuShortcut.WindowStyle = 1;
                    menuShortcut.IconLocation = shortcut.IconLocation;
                    menuShortcut.WorkingDirectory = Path.GetDirectoryName(shortcut.TargetPath);
                    menuShortcut.Save();
                    _fileList.Add(new FileInfo(menuShortcutPath));
                }
            }
            catch (Exception exception)
            {
                Logger.Write(string.Concat(new object[]
                {
                    "Произошла ошибка при отмене действия ",
                    this.Name,
                    ":\n",
                    exception
                }), Logger.MessageStatus.Error);
                // A failure stops the remaining shortcuts, but entries already recorded stay in
                // the list so Undo can still remove them.
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Undo()
        {
            // Files are removed before folders so that the folders are empty when their turn
            // comes.
            foreach (FileInfo fileInfo in this.FileList.OfType<FileInfo>())
            {
                try
                {
                    File.Delete(fileInfo.FullName);
                }
                catch (Exception exception)
                {
                    Logger.Write(string.Concat(new object[]
                    {
                        "Произошла ошибка при отмене действия ",
                        this.Name,
                        ":\n",
                        exception
                    }), Logger.MessageStatus.Error);
                }
            }

            foreach (DirectoryInfo directoryInfo in this.FileList.OfType<DirectoryInfo>())
            {
                try
                {
                    // Without the recursive flag, a folder that still holds other content, such as
                    // a manufacturer folder shared with other products, fails to delete; the
                    // failure is logged and the loop moves on.
                    Directory.Delete(directoryInfo.FullName);
                }
                catch (Exception exception)
                {
                    Logger.Write(string.Concat(new object[]
                    {
                        "Произошла ошибка при отмене действия ",
                        this.Name,
                        ":\n",
                        exception
                    }), Logger.MessageStatus.Error);
                }
            }
        }
    }
}
