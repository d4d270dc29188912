/*
 * NUnit tests for NodePath that use NSubstitute node mocks. They check that pushing adds at the
 * Bottom end and popping removes from it. They check that raising PropertyChanged for IsDeleted on
 * a node in the path truncates the path just before that node. They also check that Update copies
 * another path's contents and raises a Count change. Each test builds its own NodePath with the
 * constructor argument true and three fresh mocks.
 */
using NSubstitute;
using NUnit.Framework;
using System.ComponentModel;
using System.Linq;

namespace ObleTor.Clients.Windows.Util.Api
{
    [TestFixture]
    internal class NodePathTests
    {
        private NodePath subject;

        [Test]
        public void PushPop()
        {
            // arrange
            subject = new NodePath(true);
            var nodes = CreateNodeMocks();
            Assert.IsNull(subject.Bottom, "Bottom when created");
            Assert.IsNull(subject.Top, "Top when created");
            Assert.AreEqual(0, subject.Count, "Count when created");
            Assert.IsTrue(subject.IsEmpty, "IsEmpty when created");

            // act
            int pushCount = 0;
            foreach (var node in nodes)
            {
                subject.Push(node);
                pushCount++;
                Assert.AreEqual(pushCount, subject.Count, "Count after pushing {0} times", pushCount);
                Assert.IsFalse(subject.IsEmpty, "IsEmpty when after pushing {0} times", pushCount);
                // Each push becomes the new Bottom, so Bottom is the most recently pushed node.
                // Top is only checked while the path is empty.
                Assert.AreSame(node, subject.Bottom, "Pushed node should be bottom");
            }
            // Walking the nodes in reverse and checking Bottom before each Pop shows that the path
            // acts like a stack whose Bottom is its newest element.
            foreach (var node in nodes.Reverse())
            {
                Assert.AreSame(node, subject.Bottom, "Node while popping");
                pushCount--;
                subject.Pop();
            }

            // assert
            Assert.IsNull(subject.Bottom, "Bottom after popping all nodes");
            Assert.IsNull(subject.Top, "Top after popping all nodes");
            Assert.AreEqual(0, subject.Count, "Count when created");
            Assert.IsTrue(subject.IsEmpty, "IsEmpty when created");
        }

        [Test]
        [TestCase(0, TestName= "Top")]
        [TestCase(1, TestName = "Middle")]
        [TestCase(2, TestName = "Bottom")]
        public void DeleteNodeInPath(int indexToDelete)
        {
            // arrange
            var nodes = CreateNodeMocks();
            subject = new NodePath(true);
            foreach (var node in nodes)
            {
                subject.Push(node);
            }
            var deletedNode = nodes[indexToDelete];
            // Worked case: deleting index 1 leaves only nodes[0], so Count is 1 and Bottom is
            // nodes[0]. Deleting index 0 empties the path, so Bottom is null.
            var expectedLastNode = indexToDelete > 0 ? nodes[indexToDelete - 1] : null;

            // act
            deletedNode.IsDeleted.Returns(true);
            // IsDeleted is stubbed to true before the event fires, so any handler that reads it
            // during the notification sees the node as deleted.
            deletedNode.PropertyChanged += Raise.Event<PropertyChangedEventHandler>(deletedNode, new PropertyChangedEventArgs("IsDeleted"));

            // assert
            Assert.AreEqual(indexToDelete, subject.Count, "Path should have been truncated when node was deleted");
            Assert.AreEqual(expectedLastNode, subject.Bottom, "Path should have been truncated to the node before the deleted node");

        }

        private static INode[] CreateNodeMocks()
        {
            // Three distinct mocks supply the top, middle and bottom positions that the test cases
            // delete.
            return new[]
                       {
                           Substitute.For<INode>(),
                           Substitute.For<INode>(),
                           Substitute.For<INode>()
                       };
        }

        [Test]
        public void Update()
        {
            // arrange
            var nodes = CreateNodeMocks();
            var updateSource = new NodePath(true);
            foreach (var node in nodes)
            {
                updateSource.Push(node);
            }

            // act
            var updateTarget = new NodePath(true);
            var changed = new System.Collections.Generic.List<string>();
            // Recording the property names lets the test check that Update raised a change for
            // Count.
            updateTarget.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            updateTarget.Update(updateSource);

            // assert
            CollectionAssert.AreEqual(updateSource, updateTarget, "Subject should be same as path after update");
            CollectionAssert.Contains(changed, "Count");

            // act
            updateSource.Clear();
            updateTarget.Update(updateSource);

            // assert
            CollectionAssert.AreEqual(updateSource, updateTarget, "Subject should be same as path after update");

        }
    }
}
