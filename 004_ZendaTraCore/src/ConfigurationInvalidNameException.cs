using QuasaDex.Misc.Core;

namespace ZendaTra.Core
{
    /// <summary>
    /// Signals a configuration name that is present but not accepted.
    /// </summary>
    public class ConfigurationInvalidNameException : NMException
    {
        public ConfigurationInvalidNameException()
        {
        }
    }
}
