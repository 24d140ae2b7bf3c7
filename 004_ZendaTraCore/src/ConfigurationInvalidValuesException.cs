/*
 * An NMException subtype with only a parameterless constructor; it adds no message, fields or
 * behaviour to the base.
 */
using QuasaDex.Misc.Core;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class ConfigurationInvalidValuesException : NMException
    {
        public ConfigurationInvalidValuesException()
        {
        }
    }
}
