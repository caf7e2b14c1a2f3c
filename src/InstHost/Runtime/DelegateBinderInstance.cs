namespace InstHost.Runtime
{
    internal partial class DelegateBinder
    {
        private static void InitializeInstance(object o)
        {
        }
    }
}
