// Stand-in for Realm (not served here): the default schema that the app's module initializer
// lists its stored classes in. The stand-in stores any RealmObject class, so the list is not kept.
using System;
using System.Collections.Generic;

namespace Realms.Schema
{
    public class RealmSchema
    {
        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
        }
    }
}
