/*
 * The reasons a device name fails validation: it is blank, or it contains disallowed characters.
 */
namespace ZendaTra.Core
{
	public enum DeviceConfigurationValidationResult
	{
		NameIsEmptyOrWhiteSpace,
		NameContainsIncorrectCharacters,
	}
}
