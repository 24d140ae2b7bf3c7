// Stand-in for Realm (not served here): the default schema's list of stored classes. The stand-in
// stores any RealmObject class, so the list is only kept.
using System;
using System.Collections.Generic;

namespace Realms.Schema
{
    public class RealmSchema
    {
        private static readonly List<Type> _defaultTypes = new List<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            lock (_defaultTypes)
            {
                _defaultTypes.AddRange(types);
            }
        }
    }
}
