/*
 * Holds empty hooks; NoInlining keeps each call to Initialize or a constructor an actual call
 * instead of letting it be inlined away.
 */
using System.Runtime.CompilerServices;

namespace RuntimeSupport
{
    class Startup
    {
        static bool initialized;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize(){
		}
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Startup()
		{
		}
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Startup()
		{
		}
	}
}
