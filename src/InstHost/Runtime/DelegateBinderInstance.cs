namespace InstHost.Runtime
{
    internal partial class DelegateBinder
    {
        private static void GqRmjJvDI8HJSCa2BaN(object o)
        {
        }
    }
}
