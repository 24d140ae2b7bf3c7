/*
 * An NMException subtype with only a parameterless constructor, carrying no message or data of its
 * own.
 */
using QuasaDex.Misc.Core;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class ConfigurationEmptyNameException : NMException
    {
        public ConfigurationEmptyNameException()
        {
        }
    }
}
