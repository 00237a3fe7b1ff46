/*
 * An ObservableCollection subclass that only adds pass-through constructors, so it behaves exactly
 * like its base collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenlaVik.Helpers
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() : base() { }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }
    }
}
