/*
 * The build configurations the app can be built as, from local development through distribution.
 */
namespace ZendaTra.Core
{
	public enum AppBuildConfig
	{
		Develop,
		ReleaseDev,
		ReleaseTest,
		ReleaseProd,
		Distribution,
	}
}
