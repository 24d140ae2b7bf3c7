/*
 * Declares asynchronous, cancellable scaling of one image file into another file at a given size.
 */
using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
    public interface INMImageScalingService
    {
        Task ScaleImage(string inAbsoluteFilePath, string outAbsoluteFilePath, NMImageSize outSize, CancellationToken cancellationToken);
    }
}
