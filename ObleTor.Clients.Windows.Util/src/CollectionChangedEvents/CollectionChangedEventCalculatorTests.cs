/*
 * Checks that the calculator's TransformTo yields exactly the expected edits, in order, for adds,
 * removes, replaces and moves. It also checks that those edits leave the old list equal to the new
 * one. Each expected change is written against the list as the changes before it left it.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace ObleTor.Clients.Windows.Util.CollectionChangedEvents
{
    [TestFixture]
    internal class CollectionChangedEventCalculatorTests
    {
        private CollectionChangedEventCalculator<string> subject;

        [SetUp]
        public void SetUp()
        {
            subject = new CollectionChangedEventCalculator<string>();
        }

        /// <summary>
        /// The copy keeps the input array unchanged and, being a List, can grow and shrink. ToList
        /// forces the whole sequence before the second check, which expects the copy to match new_
        /// by then.
        /// </summary>
        private void Test(IList<string> old, IList<string> new_, params Change<string>[] expectedChanges)
        {
            var oldCopy = old.ToList();

            // The changes are compared one by one with Change.Equals, so type, indexes and items
            // must all match.
            Assert.That(subject.TransformTo(oldCopy, new_).ToList(), Is.EqualTo(expectedChanges), "Changes are different");
            Assert.That(oldCopy, Is.EqualTo(new_), "After all changes have been examine the old list should be the same as the new list");
        }

        [Test]
        public void NoChange()
        {
            // Identical lists expect no changes at all.
            Test(new[] { "a", "b", "c" }, new[] { "a", "b", "c" });
        }

        [Test]
        public void RemoveTail()
        {
            Test(new[] { "a", "b", "c" }, new[] { "a", "b" }, new Remove<string>(new[] { "c" }, 2));
        }

        [Test]
        public void RemoveTailTwo()
        {
            // Both removes are at 2 because removing c shifts d down to index 2.
            Test(new[] { "a", "b", "c", "d" }, new[] { "a", "b" },
                new Remove<string>(new[] { "c" }, 2),
                new Remove<string>(new[] { "d" }, 2));
        }

        [Test]
        public void RemoveHead()
        {
            Test(new[] { "a", "b", "c" }, new[] { "b", "c" }, new Remove<string>(new[] { "a" }, 0));
        }

        [Test]
        public void RemoveMiddleTwo()
        {
            Test(new[] { "a", "b", "c", "d" }, new[] { "a", "d" },
                new Remove<string>(new[] { "b" }, 1),
                new Remove<string>(new[] { "c" }, 1));
        }

        [Test]
        public void ReplaceOne()
        {
            Test(new[] { "a", "b", "c" }, new[] { "a", "d", "c" }, new Replace<string>(new[] { "b" }, 1, new[]{ "d"}));
        }

        [Test]
        public void Move()
        {
            Test(new[] { "a", "b", "c" }, new[] { "a", "c", "b" }, new Move<string>(new[] { "b" }, 1, 2));
        }

        /// <summary>
        /// First case: moving a to 1 gives [b, a], then adding c at 1 gives [b, c, a]. Second case:
        /// replacing index 1 gives [a, b], then b is added at 2.
        /// </summary>
        [Test]
        public void MoveBeyondTheOldListAndDuplicates()
        {
            // "a" belongs at 2, past the end of the old list, so it goes to its last place.
            Test(new[] { "a", "b" }, new[] { "b", "c", "a" }, new Move<string>(new[] { "a" }, 0, 1), new Add<string>(new[] { "c" }, 1));
            // The first "a" already matches, so the second one is not kept for it.
            Test(new[] { "a", "a" }, new[] { "a", "b", "b" }, new Replace<string>(new[] { "a" }, 1, new[] { "b" }), new Add<string>(new[] { "b" }, 2));
        }

        [Test]
        public void AddHead()
        {
            Test(new[] { "b", "c" }, new[] { "a", "b", "c" }, new Add<string>(new[] { "a" }, 0));
        }

        [Test]
        public void AddHeadTwo()
        {
            Test(new[] { "c", "d" }, new[] { "a", "b", "c", "d" }, 
                new Add<string>(new[] { "a" }, 0),
                new Add<string>(new[] { "b" }, 1));
        }

        [Test]
        public void AddTail()
        {
            Test(new[] { "a", "b" }, new[] { "a", "b", "c" }, new Add<string>(new[] { "c" }, 2));
        }

        [Test]
        public void AddTailTwo()
        {
            Test(new[] { "a", "b" }, new[] { "a", "b", "c", "d" },
                new Add<string>(new[] { "c" }, 2),
                new Add<string>(new[] { "d" }, 3));
        }

        [Test]
        public void AddMiddle() 
        {
            Test(new[] { "a", "c" }, new[] { "a", "b", "c" }, new Add<string>(new[] { "b" }, 1));
        }

        [Test]
        public void AddTwoToEmpty()
        {
             // Starting from empty, each add goes at the next index.
             Test(new string[] { }, new[] { "a", "b" }, new Add<string>(new[] { "a" }, 0), new Add<string>(new[] { "b" }, 1));
        }

        [Test]
        public void Reverse()
        {
            // Moving a from 0 to 2 gives [b, c, a], and moving b from 0 to 1 then gives [c, b, a].
            Test(new[] { "a", "b", "c" }, new[] { "c", "b", "a"},
                new Move<string>(new[] { "a" }, 0, 2),
                new Move<string>(new[] { "b" }, 0, 1));
        }
    }
}
