// Stand-in for Realm (not served here): the base of the stored classes; their public properties
// are what is kept.
namespace Realms
{
    public abstract class RealmObject
    {
    }
}
