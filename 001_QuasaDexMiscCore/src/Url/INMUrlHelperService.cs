/*
 * Checks whether a URL can be opened, and opens a URL.
 */
namespace QuasaDex.Misc.Core.Url
{
    public interface INMUrlHelperService
    {
        bool CanOpenUrl(string url);
        void OpenUrl(string url);
    }
}
