namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// An activity that is not resumed from the background: the splash screen starts instead.
	/// </summary>
	public interface INMPreventResumeView
	{
		/// <summary>
		/// True keeps the window out of screenshots and the recent-apps preview.
		/// </summary>
		bool ContainsSensitiveContent { get; }
	}

	/// <summary>
	/// An INMPreventResumeView that decides each time whether its resume is prevented.
	/// </summary>
	public interface INMConditionalPreventResumeView
	{
		bool ShouldPreventResume { get; }
	}
}
