/*
 * Supplies a fixed plan for products that unpack one archive into a folder named after the product
 * under the install path. Subclasses only fill the protected fields. The overrides turn those
 * fields into ordered action lists, with StartPercent rising along each list, and into zero, one
 * or two shortcuts that point into that folder. Update produces no actions.
 */
using System.Collections.Generic;
using InstInterface.InstallerActions;

namespace InstInterface {
    public abstract class SimpleInstallInstruction : ProductInstallInstructionBase {
        public enum NeededShortcutsEnum { None, Desctop, ProgramsMenu, Both }

        protected string SourceArchiveName;
        protected string SelfDllName;
        /// <summary>
        /// If a subclass leaves this unset, it is None, the enum's default, and GetShortcuts
        /// returns an empty list.
        /// </summary>
        protected NeededShortcutsEnum NeededShortcuts;
        protected string ShortcutName, ShortcutIconFile, ShortcutTargetFile;

        protected override List<InstallerAction> InstallActions() {
            List<InstallerAction> lst = new List<InstallerAction>();
            lst.Add(new RegisterProductAction() { StartPercent = 0 });
            lst.Add(new ExtractFilesAction() {
                StartPercent = 10,
                NeedRegister = true,
                ArchivePath = SourceArchiveName,
                TargetDir = InstructionProcessor.InstallPath + "\\" + ProductDescription.Name + "\\"
            });
            lst.Add(new CreateUninstallerAction() {
                StartPercent = 90,
                UninstallDllName = SelfDllName,
                UninstallResourceName = SelfDllName
            });
            return lst;
        }

        protected override List<InstallerAction> UninstallActions() {
            List<InstallerAction> lst = new List<InstallerAction>();

            GetFileListAction getFileListAction = new GetFileListAction() { StartPercent = 0 };
            lst.Add(getFileListAction);
            // PathList is taken from the listing action while the list is built, before either
            // action runs, so both actions share that one reference. Keep the listing action ahead
            // of the removal action.
            lst.Add(new RemoveFilesAction() { StartPercent = 10, PathList = getFileListAction.PathList });
            lst.Add(new UnregisterProductAction() { StartPercent = 90 });
            return lst;
        }

        protected override List<ProductShortcut> GetShortcuts() {
            List<ProductShortcut> scList = new List<ProductShortcut>();
            ProductShortcut sc;

            // Both passes both tests and gives two shortcuts, desktop first. Example: install path
            // C:\Apps, product App and icon app.ico give C:\Apps\App\app.ico, inside the folder
            // ExtractFilesAction unpacks into.
            if((this.NeededShortcuts == SimpleInstallInstruction.NeededShortcutsEnum.Both) || (this.NeededShortcuts == SimpleInstallInstruction.NeededShortcutsEnum.Desctop)) {
                sc = new ProductShortcut();
                sc.Destination = ShortcutDestinationEnum.Desctop;
                // A null or empty ShortcutName falls back to the product name.
                sc.Name = string.IsNullOrEmpty(ShortcutName) ? ProductDescription.Name : ShortcutName;
                sc.IconLocation = InstructionProcessor.InstallPath + "\\" +
                                  ProductDescription.Name + "\\" + ShortcutIconFile;
                sc.TargetPath = InstructionProcessor.InstallPath + "\\" +
                    ProductDescription.Name + "\\" + ShortcutTargetFile;
                scList.Add(sc);
            }

            if((this.NeededShortcuts == NeededShortcutsEnum.Both) || (this.NeededShortcuts == SimpleInstallInstruction.NeededShortcutsEnum.ProgramsMenu)) {
                sc = new ProductShortcut();
                sc.Destination = ShortcutDestinationEnum.ProgramsMenu;
                sc.Name = string.IsNullOrEmpty(ShortcutName) ? ProductDescription.Name : ShortcutName;
                sc.IconLocation = InstructionProcessor.InstallPath + "\\" +
                                  ProductDescription.Name + "\\" + ShortcutIconFile;
                sc.TargetPath = InstructionProcessor.InstallPath + "\\" +
                    ProductDescription.Name + "\\" + ShortcutTargetFile;
                scList.Add(sc);
            }
            return scList;
        }

        protected override List<InstallerAction> UpdateActions() {
            // Returns an empty list rather than null, so an update runs no actions.
            return new List<InstallerAction>();
        }
    }
}
