namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// An activity with a loading overlay that its fragments show and hide.
    /// </summary>
    public interface ILoadingIndicatorProvidingActivity
    {
        void ShowLoadingIndicator(string title, string message);

        void HideLoadingIndicator();
    }
}
