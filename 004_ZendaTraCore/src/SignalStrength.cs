/*
 * Signal strength in five buckets, from Great down to NoSignal.
 */
namespace ZendaTra.Core
{
    public enum SignalStrength
    {
        Great,
        Good,
        Medium,
        Low,
        NoSignal,
    }
}
