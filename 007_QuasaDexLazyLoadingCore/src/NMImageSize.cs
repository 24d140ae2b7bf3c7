/*
 * Width and height of an image, where the default 0x0 counts as unset.
 */
namespace QuasaDex.LazyLoading.Core
{
    public struct NMImageSize
    {
        public int Width;
        public int Height;

        /// <summary>
        /// Both sides must be positive, the same test ToString uses.
        /// </summary>
        public bool IsValid => Width > 0 && Height > 0;

        public override string ToString()
        {
            if (Width > 0 && Height > 0)
                return string.Format("{0}x{1}", Width, Height);

            return "<undefined>";
        }
    }
}
