using System;

namespace QuasaDex.Core.Droid.Fragging
{
	/// <summary>
	/// Marks a fragment that builds its own view model from the request in its arguments.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MvxOwnedViewModelFragmentAttribute : Attribute
	{
	}
}
