/*
 * Holds one shell change notification kind with two item strings, which the constructor sets to
 * empty rather than null.
 */
using System.Runtime.CompilerServices;

namespace Melratra
{
	public struct NotifyInfos
	{
		public ShellNotifications.SHCNE Notification;

		public string Item1;

		public string Item2;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NotifyInfos(ShellNotifications.SHCNE notification)
		{
			Notification = notification;
			Item1 = "";
			Item2 = "";
		}
	}
}
