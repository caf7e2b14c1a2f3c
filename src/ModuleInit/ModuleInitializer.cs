/*
 * Partial class whose constructor hands itself to InitializeInstance, while the static Initialize
 * hook has an empty body.
 */
using System.Runtime.CompilerServices;

namespace ModuleInit
{
    internal partial class ModuleInitializer
    {
        private static bool isInitialized;

        /// <summary>
        /// NoInlining makes calls to this method stay real calls rather than being folded into
        /// callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleInitializer()
        {
            InitializeInstance(this);
        }
    }
}
