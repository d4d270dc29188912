/*
 * Produces single-item Replace, Remove, Add and Move operations that turn one list into another,
 * applying each to the old list before yielding it. A matched prefix grows index by index. At the
 * first difference, the operation is chosen by whether each of the two differing items still
 * appears later in the other list. Once either list runs out, the leftover tail is removed or
 * appended.
 */
using System.Collections.Generic;
using System.Linq;
using ObleTor.Clients.Windows.Util.Nlog;
using NLog;
using ObleTor.Clients.Windows.Util.Assertions;

namespace ObleTor.Clients.Windows.Util.CollectionChangedEvents
{
    public class CollectionChangedEventCalculator<T>
    {
        /// <summary>
        /// The method is an iterator, so nothing runs, old included, until the caller enumerates
        /// the result.
        /// </summary>
        public IEnumerable<Change<T>> TransformTo(IList<T> old, IList<T> new_)
        {
            logger.Debug("Tranforming {0} to {1}", new LazyEnumerableToString<T>(old), new LazyEnumerableToString<T>(new_));
            // current is the same list object as old, not a copy, so whatever each Apply does to
            // old is what the next step reads.
            IList<T> current = old;
            // Last index known to match in both lists; -1 means no prefix has matched yet.
            int correctToIndex = -1;
            while (correctToIndex < new_.Count - 1 && correctToIndex < current.Count - 1)
            {
                int i = correctToIndex + 1;
                var ci = current[i];
                var ni = new_[i];
                logger.Debug("Correct to {0} considering {1} and {2} at {3} in {4} and {5}", correctToIndex, ci, ni, i, new LazyEnumerableToString<T>(current), new LazyEnumerableToString<T>(new_));
                if (!ci.Equals(ni))
                {
                    // Only the unmatched parts are searched, so an equal item in the matched prefix
                    // is not taken for one still to place.
                    int index_of_ci_in_new = IndexOf(new_, ci, i);
                    int index_of_ni_in_current = IndexOf(current, ni, i);
                    logger.Debug("Indexes {0} {1}", index_of_ci_in_new, index_of_ni_in_current);
                    // ci is not wanted later in new_. If ni is also absent from the rest of
                    // current, one is swapped for the other; otherwise ci is dropped.
                    if (index_of_ci_in_new == -1)
                    {
                        if (index_of_ni_in_current == -1)
                        {
                            Replace<T> replace = new Replace<T>(new List<T> {ci}, i, new List<T> {ni});
                            replace.Apply(old);
                            logger.Debug("Yielding operation {0}", replace);
                            yield return replace;
                            correctToIndex = i;
                        }
                        else
                        {
                            // correctToIndex is not advanced, because a different item now stands
                            // at i and must be compared again.
                            Remove<T> remove = new Remove<T>(new List<T> {ci}, i);
                            remove.Apply(old);
                            logger.Debug("Yielding operation {0}", remove);
                            yield return remove;
                        }
                    }
                    else if (index_of_ni_in_current == -1)
                    {
                        Add<T> add = new Add<T>(new List<T> {ni}, i);
                        add.Apply(old);
                        logger.Debug("Yielding operation {0}", add);
                        yield return add;
                        correctToIndex = i;
                    }
                    else
                    {
                        // Both items occur later in the other list, so one of them is moved
                        // instead of being added or removed.
                        if (index_of_ci_in_new != i)
                        {
                            // The target stays inside current, which may be shorter than new_. Where
                            // an equal item stands there the move would change nothing, so ni is
                            // moved to i instead.
                            int to = System.Math.Min(index_of_ci_in_new, current.Count - 1);
                            Move<T> move = current[to].Equals(ci)
                                ? new Move<T>(new List<T> {ni}, index_of_ni_in_current, i)
                                : new Move<T>(new List<T> {ci}, i, to);
                            move.Apply(old);
                            logger.Debug("Yielding operation {0}", move);
                            yield return move;
                        }
                    }
                }
                else
                {
                    logger.Debug("Same");
                    correctToIndex = i;
                }
                if (correctToIndex >= 0)
                {
                    Assert.AreEqual(current[correctToIndex], new_[correctToIndex], "Must now have equal objects at correctTo {0}", correctToIndex);
                }
                logger.Debug("Now correct to {0}, current is {1}, new is {2}", correctToIndex, new LazyEnumerableToString<T>(current), new LazyEnumerableToString<T>(new_));
            }
            logger.Debug("Exhausted a list. Now correct to {0} with current count {1}, new count {2}", correctToIndex, current.Count, new_.Count);
            // The loop stopped because one list ran out, so only a surplus tail or a missing tail
            // can remain.
            if (current.Count > new_.Count)
            {
                // Every Remove targets index new_.Count, the first surplus position. ToList builds
                // all of them before any Apply, so current is not being enumerated while old
                // changes.
                foreach (var item in current.Skip(new_.Count).Select(item => new Remove<T>(new[] { item }, new_.Count)).ToList())
                {
                    item.Apply(old);
                    yield return item;
                }
            }
            else if (current.Count < new_.Count)
            {
                // Select is lazy, so current.Count is read as each Add is built, after the
                // previous Add has been applied.
                foreach (var item in new_.Skip(current.Count).Select(item => new Add<T>(new[] { item }, current.Count)))
                {
                    item.Apply(old);
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Linear search from start using T's Equals. It returns -1 when the item is absent or
        /// start is at or past the end.
        /// </summary>
        private static int IndexOf(IList<T> list, T item, int start)
        {
            for (int k = start; k < list.Count; k++)
                if (list[k].Equals(item))
                    return k;
            return -1;
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
