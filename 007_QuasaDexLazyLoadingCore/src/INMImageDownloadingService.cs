using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
	/// <summary>
	/// Image downloading interface
	/// </summary>
	public interface INMImageDownloadingService
	{
		/// <summary>
		/// Gets contents of the specified URL and saves it into temporary file.
		/// </summary>
		/// <param name="url">Url which contents should be downloaded</param>
		/// <param name="cancellationToken">Cancellation Token</param>
		/// <returns>temporary file containing downloaded file contents</returns>
		Task<string> GetUrlContentsAsync(Uri url, CancellationToken cancellationToken);

		/// <summary>
		/// Takes the source URL and a file path and returns a path as a string.
		/// </summary>
		string DuplicateImage(Uri url, string filePath);
	}
}
