/*
 * Turns caller-supplied delegates into an installer action, with an optional display name.
 */
using DotNet4Replacement;

namespace InstInterface.InstallerActions
{
    public class CustomAction : InstallerAction
    {
        public override string Name
        {
            get 
            {
                return CustomName ?? "Custom action";
            }
        }

        public string CustomName { get; set; }
        public Func<bool> DoFunc { get; set; }
        public Action UndoFunc { get; set; }

        public override bool Do()
        {
            // A missing DoFunc reports failure instead of throwing.
            return DoFunc != null && DoFunc();
        }

        public override void Undo()
        {
            // Undo with no delegate does nothing.
            if (UndoFunc != null)
                UndoFunc();
        }
    }
}
