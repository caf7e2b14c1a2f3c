/*
 * Runs a list of child installer actions in order as one action. Each child gets this action's
 * Processor and Product, and its progress range is mapped into this action's own range. Do stops
 * at the first child that fails or throws, or when the user aborts, and actionNumber records how
 * far it got. Undo then rolls children back from that point toward the first one. CustomName, when
 * set, replaces the default display name.
 */
using System;
using System.Collections.Generic;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// Action which can consist of other actions.
    /// </summary>
    public class CompositeAction : InstallerAction
    {
        /// <summary>
        /// Name of action (for installer program)
        /// </summary>
        public override string Name
        {
            get
            {
                return CustomName ?? "Сложное действие";
            }
        }

        private string _customName;

        /// <summary>
        /// Custom name of action (for installer program).
        /// </summary>
        public string CustomName
        {
            get { return _customName; }
            set { _customName = value; }
        }

        /// <summary>
        /// Index of the child being run. Do sets it, and Undo reads it to decide where rollback
        /// starts.
        /// </summary>
        protected int actionNumber;
        protected List<InstallerAction> actions = new List<InstallerAction>();

        /// <summary>
        /// List of child actions.
        /// </summary>
        public List<InstallerAction> Actions
        {
            get { return actions; }
        }

        /// <summary>
        /// Defines behaivior of action for installation.
        /// </summary>
        public override bool Do()
        {
            Boolean result = false;
            Logger.Write(string.Format("Начало выполнения сложного действия {0}.", Name));
            // Reset on every run so that Undo reflects only the latest run.
            actionNumber = 0;
            while (true)
            {
                // Reaching the end of the list counts as success, and this includes an empty list.
                if (actionNumber >= actions.Count)
                {
                    Logger.Write($"Успешно выполнено сложное действие {Name}.");
                    return true;
                }
                // The abort flag is checked only between children, so a running child finishes
                // first. An abort returns false without logging an error.
                if (Processor != null && Processor.IsAbortedByUser)
                {
                    return false;
                }
                actions[actionNumber].Processor = this.Processor;
                actions[actionNumber].Product = this.Product;
                // A child's StartPercent is treated as a percentage of this action's range. With
                // StartPercent 20, EndPercent 60 and a child StartPercent of 50, the child starts
                // at 20 + 40 * 50 / 100 = 40.
                actions[actionNumber].StartPercent = StartPercent + (Int32)((EndPercent - StartPercent) * actions[actionNumber].StartPercent / 100.0);
                // The child ends where the next child starts, computed from the next child's
                // StartPercent before that child is remapped. The last child ends at this action's
                // EndPercent.
                actions[actionNumber].EndPercent = actionNumber < actions.Count - 1 ? StartPercent + (Int32)((EndPercent - StartPercent) * actions[actionNumber + 1].StartPercent / 100.0) : EndPercent; // безопасность!
                try
                {
                    Logger.Write("Подготовка к установке компонента " + actions[actionNumber].Name + ".");
                    result = actions[actionNumber].Do();
                    Logger.Write(actions[actionNumber].Name + " - Результат: " + result);
                    // A false result is turned into an exception so that both kinds of failure
                    // take the same logging and reporting path below.
                    if (!result)
                    {
                        throw new Exception("В результате выполнения действия получено сообщение False. Тип действия: " + actions[actionNumber]);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("Во время действия " + Name + " произошла непредвиденная ошибка " + e.GetType() + " : " + e, Logger.MessageStatus.Error);
                    Processor.InstallProcessError("Произошла непредвиденная ошибка во время установки. Попробуйте перезапустить программу установки. " + e.Message);
                    return false;
                }
                // The index advances only after a success, so after a failure it still points at
                // the failed child.
                actionNumber++;
            }
        }

        /// <summary>
        /// Defines behaivior of action for uninstallation.
        /// </summary>
        public override void Undo()
        {
            // Rollback starts at the failed child when Do stopped early. After full success
            // actionNumber equals the count, so rollback starts at the last child. An empty list
            // gives -1, and nothing is undone.
            var last = actions != null ? Math.Min(actionNumber, actions.Count - 1) : actionNumber;
            for (var i = last; i >= 0; i--)
            {
                try
                {
                    Logger.Write("Откат действия " + actions[i].Name);
                    actions[i].Undo();
                    Logger.Write("Действие " + actions[i].Name + " откачено.");
                }
                catch (Exception e)
                {
                    // A child whose Undo throws is logged, and rollback continues with the earlier
                    // children.
                    Logger.Write("Во время действия " + Name + " произошла непредвиденная ошибка " + e, Logger.MessageStatus.Error);
                }
            }
        }
    }
}
