using MvvmCross.Plugins.Messenger;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// The splash screen of a launch has started.
	/// </summary>
	public class NMAppWillFinishLaunchingMessage : MvxMessage
	{
		public NMAppWillFinishLaunchingMessage(object sender) : base(sender)
		{
		}
	}

	/// <summary>
	/// The first activity after the splash screen has started.
	/// </summary>
	public class NMAppFinishedLaunchingMessage : MvxMessage
	{
		public NMAppFinishedLaunchingMessage(object sender) : base(sender)
		{
		}
	}

	/// <summary>
	/// An activity started while none was started.
	/// </summary>
	public class NMAppWillEnterForegroundMessage : MvxMessage
	{
		public NMAppWillEnterForegroundMessage(object sender) : base(sender)
		{
		}
	}

	/// <summary>
	/// The last started activity has stopped.
	/// </summary>
	public class NMAppDidEnterBackgroundMessage : MvxMessage
	{
		public NMAppDidEnterBackgroundMessage(object sender) : base(sender)
		{
		}
	}
}
