/*
 * The three backend environments the app can target.
 */
namespace ZendaTra.Core
{
	public enum BackendConfig
	{
		Dev,
		Test,
		Prod,
	}
}
