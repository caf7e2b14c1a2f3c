namespace ModuleInit
{
    internal partial class ModuleInitializer
    {
        private static void InitializeInstance(ModuleInitializer instance)
        {
        }
    }
}
