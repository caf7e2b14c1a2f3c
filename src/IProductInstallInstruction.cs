/*
 * Describes one product's install, update or uninstall job: the product and its status, uninstall
 * cleanup choices, licenses and shortcuts, named string parameters, and the steps it runs. An
 * assigned processor is reached through InstructionProcessor. DoActions has a matching
 * RollbackActions. PostActions and UninstallPostActions are separate follow-up hooks.
 */
using System;
using System.Collections.Generic;
using InstInterface.Requirements;

namespace InstInterface
{
    /// <summary>
    /// Implementing IComparable lets a list of instructions be sorted; each implementer decides the
    /// ordering.
    /// </summary>
    public interface IProductInstallInstruction : IComparable
    {
        IProductInstallInstructionProcessor InstructionProcessor { set; get; }

        ProductDescription ProductDescription { get; }

        ProductInstructionStatusEnum Status { get; set; }

        bool UninstallIsDeleteFromProgramFiles { get; set; }

        bool UninstallIsDeleteFromAppData { get; set; }

        string ProductAppDataPath { get; }

        List<ILicense> Licenses { get; }

        List<ProductShortcut> ProductShortcuts { get; }

        ProductDescription UpdatedProduct { set; get; }

        bool ImportOldSettings { get; set; }

        bool OnlyUpdateOldVersion { get; set; }

        List<ProductRequirement> GetRequirements();

        /// <summary>
        /// Custom parameters are string name/value pairs that GetCustomParam later looks up by
        /// name.
        /// </summary>
        void AddCustomParam(String name, String value);

        String GetCustomParam(String name);

        void DoCustomOperations();

        void DoActions();

        void RollbackActions();

        void PostActions();

        void UninstallPostActions();

        RunAfterProcessDesc GetRunAfterProcess();
    }
}
