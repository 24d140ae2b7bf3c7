namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// An activity with a toolbar whose title its fragments set.
    /// </summary>
    public interface IToolbarProvidingActivity
    {
        void SetTitle(string title);
    }
}
