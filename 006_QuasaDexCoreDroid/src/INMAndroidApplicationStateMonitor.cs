namespace QuasaDex.Core.Droid
{
	public enum NMAndroidApplicationState
	{
		Foreground,
		Background
	}

	/// <summary>
	/// Tells whether any activity of the app is started.
	/// </summary>
	public interface INMAndroidApplicationStateMonitor
	{
		NMAndroidApplicationState ApplicationState { get; }
	}
}
