using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
    /// <summary>
    /// Interface to load image, for specified file path and size
    /// </summary>
    /// <typeparam name="TImage">Type of the native image</typeparam>
	public interface INMImageLoadingService<TImage> where TImage : class
	{
        /// <summary>
        /// Loads the image
        /// </summary>
        /// <param name="filePath">Absolute path to the file containing the image</param>
        /// <param name="size">Approximate size of the image to be loaded</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Loaded image, actual size of the image may differ from the one requested</returns>
		Task<TImage> LoadImage(string filePath, NMImageSize size, CancellationToken cancellationToken);
	}
}
