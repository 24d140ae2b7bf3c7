namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// A fragment that handles Back itself before its activity does.
    /// </summary>
    public interface IOnBackPressedListener
    {
        /// <summary>
        /// True when the fragment handled Back, so the activity does nothing more.
        /// </summary>
        bool OnBackPressed();
    }
}
