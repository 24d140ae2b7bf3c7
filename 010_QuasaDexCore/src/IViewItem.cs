namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Marks an object shown as one row or header of a list.
    /// </summary>
    public interface IViewItem
    {
    }
}
