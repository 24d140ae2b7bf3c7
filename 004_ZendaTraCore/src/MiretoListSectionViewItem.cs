/*
 * Empty NMListSectionViewItem subclass; each section holds a Header and an Items list.
 */
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class MiretoListSectionViewItem<BaseViewItem> : NMListSectionViewItem<BaseViewItem>
    {
    }
}
