// Replacement for Livet's ObservableSynchronizedCollection<T> (Livet is not served here):
// an observable list whose changes are made one at a time under a lock.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Livet
{
    public class ObservableSynchronizedCollection<T> : ObservableCollection<T>
    {
        private readonly object gate = new object();

        public ObservableSynchronizedCollection()
        {
        }

        public ObservableSynchronizedCollection(IEnumerable<T> items) : base(items)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            lock (gate) base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            lock (gate) base.SetItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (gate) base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            lock (gate) base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            lock (gate) base.ClearItems();
        }
    }
}
