/*
 * An NMException subtype with only a parameterless constructor, which adds no message, fields or
 * behaviour.
 */
using QuasaDex.Misc.Core;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class ConfigurationInvalidNameException : NMException
    {
        public ConfigurationInvalidNameException()
        {
        }
    }
}
