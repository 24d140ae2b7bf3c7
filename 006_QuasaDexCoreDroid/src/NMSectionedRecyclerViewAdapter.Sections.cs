using System.Linq;

namespace QuasaDex.Core.Droid
{
    public partial class NMSectionedRecyclerViewAdapter<TSectionViewItem>
    {
        protected TSectionViewItem GetSectionItemAt(int section)
        {
            return this.ViewItems.ElementAt(section);
        }
    }
}
