// Stands in for the Flux engine's Win32 input hooks (mouse hook, key injection); there are no hooks here.
using System.Windows.Input;

namespace Flux.Win32
{
	public static class MouseHook
	{
		public static void Init() { }
	}

	public static class KeyNotify
	{
		// false: the key was not injected
		public static bool Inject(Key key) => false;
	}
}
