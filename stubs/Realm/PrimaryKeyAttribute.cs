// Stand-in for Realm (not served here): marks the property whose value must be unique per class.
using System;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
