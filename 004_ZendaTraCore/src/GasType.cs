/*
 * Gas kinds with explicit values 1 and 2, so the default value zero matches neither member.
 */
namespace ZendaTra.Core
{
	public enum GasType
	{
		Propane = 1,
		Butane = 2,
	}
}
