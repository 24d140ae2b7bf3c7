// Stand-in for Realm (not served here): a write transaction. Commit saves the file; disposing an
// uncommitted transaction puts back the objects added or removed in it.
using System;
using System.Collections.Generic;

namespace Realms
{
    public class Transaction : IDisposable
    {
        private readonly Dictionary<string, List<RealmObject>> _snapshot;
        private bool _isFinished;

        internal Transaction(Dictionary<string, List<RealmObject>> snapshot)
        {
            _snapshot = snapshot;
        }

        public void Commit()
        {
            Realm.Save();
            _isFinished = true;
            Realm.EndWrite(this, null);
        }

        public void Dispose()
        {
            if (!_isFinished)
            {
                _isFinished = true;
                Realm.EndWrite(this, _snapshot);
            }
        }
    }
}
