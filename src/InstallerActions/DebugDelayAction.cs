/*
 * Blocks the calling thread for thirty seconds, then reports success; Undo has nothing to revert.
 */
namespace InstInterface.InstallerActions
{
    public class DebugDelayAction : InstallerAction
    {
        public override string Name
        {
            get { return "Debug delay"; }
        }

        public override bool Do()
        {
            System.Threading.Thread.Sleep(30000);

            return true;
        }

        public override void Undo()
        {
        }
    }
}
