/*
 * Panel shown by a TabController and found by its TabId; by default it has no pending changes, and
 * committing does nothing.
 */
using System;

namespace Component_Commerce
{
    public abstract class Tab<Id> : Panel
    {
        public abstract Id TabId { get; }

        public virtual void Initialize()
        {
        }

        public virtual bool HasChangesToCommit()
        {
            return false;
        }

        public virtual void CommitChanges(Action onEndCommit)
        {
        }
    }
}
