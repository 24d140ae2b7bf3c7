/*
 * Tests one bit of a byte, where position 0 is the lowest bit.
 */
namespace ZendaTra.Core
{
    public static class ExtensionMethods
    {   
        public static bool IsBitSet(this byte b, int bitPosition)
        {
            return (b & (1 << bitPosition)) != 0;
        }
    }
}
