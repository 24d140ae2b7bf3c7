using System.Collections.Generic;

namespace QuasaDex.Core.Core
{
    /// <summary>
    /// A section whose rows form a typed list.
    /// </summary>
    public class NMListSectionViewItem<T> : NMSectionViewItem
    {
        public new IList<T> Items
        {
            get { return (IList<T>)base.Items; }
            set { base.Items = value; }
        }
    }
}
