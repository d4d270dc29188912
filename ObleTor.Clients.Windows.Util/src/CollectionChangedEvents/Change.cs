/*
 * Represents single edits to a list as objects that can both replay the edit on an IList<T> and
 * produce the matching NotifyCollectionChangedEventArgs. Each subclass constructor sets the item
 * and index properties and uses -1 for an index the edit does not need. Apply then changes the
 * list in place, and ToEventArgs reports the same edit. Changes compare by type, both indexes and
 * item contents, so an expected list of changes can be checked against a computed one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ObleTor.Clients.Windows.Util.Collections.Generic;

namespace ObleTor.Clients.Windows.Util.CollectionChangedEvents
{
    public abstract class Change<T>
    {
        /// <summary>
        /// Edits the given list in place, reading the indexes as positions in the list as it stands
        /// now, so a sequence of changes must be applied in order.
        /// </summary>
        public abstract void Apply(IList<T> old);

        public IList<T> NewItems { get; protected set; }
        public int NewStartingIndex { get; protected set; }

        public IList<T> OldItems { get; protected set; }
        public int OldStartingIndex { get; protected set; }

        /// <summary>
        /// Uses the same two indexes that Equals checks, so equal changes get equal hashes; e.g. an
        /// Add at 2 has old index -1, giving (2 + 1) * (-1 + 59) = 174.
        /// </summary>
        public override int GetHashCode()
        {
            return (NewStartingIndex + 1) * (OldStartingIndex + 59);
        }

        public override bool Equals(object other)
        {
            var change = other as Change<T>;
            if (change == null)
            {
                return false;
            }
            return Equals(change);
        }

        /// <summary>
        /// IsInstanceOfType is false for null, so a null argument returns false. Item lists are
        /// compared element by element, so two changes built from different arrays holding the same
        /// items are equal.
        /// </summary>
        public bool Equals(Change<T> other)
        {
            if (!GetType().IsInstanceOfType(other))
            {
                return false;
            }
            if (OldStartingIndex != other.OldStartingIndex)
            {
                return false;
            }
            if (NewStartingIndex != other.NewStartingIndex)
            {
                return false;
            }
            if (OldItems == null && other.OldItems != null)
            {
                return false;
            }
            if (OldItems != null && !OldItems.SequenceEqual(other.OldItems))
            {
                return false;
            }
            if (NewItems == null && other.NewItems != null)
            {
                return false;
            }
            if (NewItems != null && !NewItems.SequenceEqual(other.NewItems))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            // Null and empty item lists both print as empty brackets.
            return string.Format("{0} OldItems [ {1} ] OldStartingIndex {2} NewItems [ {3} ] NewStartingIndex {4}",
                GetType().Name, 
                OldItems != null ? string.Join(", ", OldItems) : "",
                OldStartingIndex,
                NewItems != null ? string.Join(", ", NewItems) : "",
                NewStartingIndex);
        }

        /// <summary>
        /// The item lists are cast to non-generic IList for the event args. Arrays and
        /// List&lt;T&gt; support this, but a list type that does not makes the cast throw.
        /// </summary>
        public abstract NotifyCollectionChangedEventArgs ToEventArgs();
    }

    public class Add<T> : Change<T>
    {
        public Add(IList<T> newItems, int newStartingIndex)
        {
            this.OldItems = null;
            this.OldStartingIndex = -1;
            this.NewItems = newItems;
            this.NewStartingIndex = newStartingIndex;
        }

        public override void Apply(IList<T> old)
        {
            old.Insert(NewStartingIndex, NewItems);
        }

        public override NotifyCollectionChangedEventArgs ToEventArgs()
        {
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                (IList)NewItems,
                NewStartingIndex);
        }
    }

    public class Remove<T> : Change<T>
    {
        public Remove(IList<T> oldItems, int oldStartingIndex)
        {
            this.OldItems = oldItems;
            this.OldStartingIndex = oldStartingIndex;
            this.NewItems = null;
            this.NewStartingIndex = -1;
        }

        public override void Apply(IList<T> old)
        {
            // Only OldItems.Count is used here; the items are not checked against the list.
            old.RemoveAt(OldStartingIndex, OldItems.Count);
        }
        public override NotifyCollectionChangedEventArgs ToEventArgs()
        {
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                (IList)OldItems,
                OldStartingIndex);
        }
    }

    internal class Replace<T> : Change<T>
    {
        public Replace(IList<T> oldItems, int oldStartingIndex, IList<T> newItems)
        {
            this.OldItems = oldItems;
            this.OldStartingIndex = oldStartingIndex;
            this.NewItems = newItems;
            this.NewStartingIndex = -1;
        }

        public override void Apply(IList<T> old)
        {
            // The old items come out at OldStartingIndex and the new ones go in at that same
            // index, which is why NewStartingIndex stays -1.
            old.RemoveAt(OldStartingIndex, OldItems.Count);
            old.Insert(OldStartingIndex, NewItems);
        }
        public override NotifyCollectionChangedEventArgs ToEventArgs()
        {
            // This constructor takes the new items before the old ones.
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                (IList)NewItems,
                (IList)OldItems,
                OldStartingIndex);
        }
    }

    internal class Move<T> : Change<T>
    {
        public Move(IList<T> oldItems, int oldStartingIndex, int newStartingIndex) 
        {
            this.OldItems = oldItems;
            this.OldStartingIndex = oldStartingIndex;
            this.NewItems = null;
            this.NewStartingIndex = newStartingIndex;
        }

        public override void Apply(IList<T> old)
        {
            // NewStartingIndex counts positions after the removal: Move(["b"], 1, 2) on [a, b, c]
            // first leaves [a, c], then inserts at 2 to give [a, c, b].
            old.RemoveAt(OldStartingIndex, OldItems.Count);
            old.Insert(NewStartingIndex, OldItems);
        }

        public override NotifyCollectionChangedEventArgs ToEventArgs()
        {
            // This constructor takes the new index before the old one.
            return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                (IList)OldItems, NewStartingIndex, OldStartingIndex);
        }
    }
}
