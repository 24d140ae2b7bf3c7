/*
 * Carries a permission request's code, the requested permission names and their grant results
 * through the MvvmCross messenger; the constructor sets all three once.
 */
using Android.Content.PM;
using MvvmCross.Plugins.Messenger;

namespace QuasaDex.Core.Droid
{
	public class NMPermissionRequestResultMessage : MvxMessage
	{
		public int RequestCode { get; private set; }

		public string[] Permissions { get; private set; }

		public Permission[] GrantResults { get; private set; }

		public NMPermissionRequestResultMessage(object sender, int requestCode, string[] permissions, Permission[] grantResults)
			: base(sender)
		{
			RequestCode = requestCode;
			Permissions = permissions;
			GrantResults = grantResults;
		}
	}
}
