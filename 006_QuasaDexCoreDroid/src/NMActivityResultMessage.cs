/*
 * Carries an activity's request code, result code and returned intent through the MvvmCross
 * messenger, as read-only properties set once by the constructor.
 */
using Android.App;
using Android.Content;
using MvvmCross.Plugins.Messenger;

namespace QuasaDex.Core.Droid
{
	public class NMActivityResultMessage : MvxMessage
	{
		public int RequestCode { get; private set; }

		public Result ResultCode { get; private set; }

		public Intent Data { get; private set; }

		public NMActivityResultMessage(object sender, int requestCode, Result resultCode, Intent data)
			: base(sender)
		{
			RequestCode = requestCode;
			ResultCode = resultCode;
			Data = data;
		}
	}
}
