using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RalbeRo.ViewModel
{
    /// <summary>
    /// Observable collection whose change events can be paused: set Notify to false, make many
    /// edits, then call NotifyReset to turn events back on and raise a single Reset so bound views
    /// reload once.
    /// </summary>
    public class ObservableCollectionNotify<T> : ObservableCollection<T>
    {
        private bool mNotify = true;

        public ObservableCollectionNotify() : base() { }
        public ObservableCollectionNotify(IEnumerable<T> collection) : base(collection) { }
        public ObservableCollectionNotify (List<T> list) : base(list) { }

        public bool Notify { get { return mNotify; } set { mNotify = value; } }

        public void NotifyReset()
        {
            mNotify = true;
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // While paused, CollectionChanged events are dropped, not queued; the base class still
            // raises property change notifications for Count and the indexer.
            if (mNotify)
                base.OnCollectionChanged(e);
        }
    }
}
