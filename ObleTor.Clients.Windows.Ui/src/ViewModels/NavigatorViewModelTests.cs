/*
 * NUnit tests for NavigatorViewModel's browsing history: pushing node paths, moving Back and
 * Forwards, restoring selections and searches, and shortening paths when a node is deleted. SetUp
 * builds a fresh subject whose SimpleClient is an NSubstitute mock. Its DataStore returns a mocked
 * root node, so root-level searches return the nodes prepared by ExpectSearchLocal or
 * ExpectSearchServer. Navigation tests push NodeStub chains built by MakePath, and the deletion
 * tests remove nodes from those chains with Delete. PropertyChangeDetector records notifications
 * between Create and Check, so a test can require that given properties do or do not report a
 * change.
 */
using System;
using NUnit.Framework;
using ObleTor.Clients.Windows.Ui;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Stubs;
using ObleTor.Clients.Windows.Util.Api;
using NSubstitute;
using System.Diagnostics.CodeAnalysis;
using ObleTor.Clients.Windows.Util.Extensions;

namespace ObleTor.Clients.Windows.Ui.ViewModels {

	/// <summary>
	/// NUnit skips this fixture on platforms other than Windows.
	/// </summary>
	[TestFixture]
	[Platform("Win", Reason = "The view model needs WPF, which runs on Windows only")]
	class NavigatorViewModelTests {

		NavigatorViewModel subject;
		/// <summary>
		/// SetUp does not reset this counter, so numbering carries on from test to test; titles
		/// only need to differ from one another.
		/// </summary>
		int nextNodeId;
		INode rootNodeMock;
		ISimpleClient simpleClientMock;
		IDataStore dataStoreMock;

		[SetUp]
		public void SetUp()
		{
			// The subject is rebuilt before every test so history from one test never leaks into
			// another; SimpleClient is assigned only after the mocks behind it are configured.
			subject = new NavigatorViewModel();
			rootNodeMock = Substitute.For<INode>();
			rootNodeMock.Title.Returns("Root");
			simpleClientMock = Substitute.For<ISimpleClient>();
			dataStoreMock = Substitute.For<IDataStore>();
			// The mock chain runs client to DataStore to RootNode, the root the subject searches
			// from.
			dataStoreMock.RootNode.Returns(rootNodeMock);
			simpleClientMock.DataStore.Returns(dataStoreMock);
			subject.SimpleClient = simpleClientMock;
		}


		[Test]
		public void NodePathConstructor()
		{
			var nodePath = MakePath();
			subject = new NavigatorViewModel(nodePath);
			// Besides copying the given path, this constructor must start with a local search
			// context and empty text.
			CollectionAssert.AreEqual(nodePath, subject.NodePath);
			Assert.NotNull(subject.SearchContext);
			Assert.AreEqual(SearchType.Local, subject.SearchContext.SearchType);
			Assert.AreEqual("", subject.SearchContext.SearchText);
		}

		[Test]
		public void PushOne()
		{
			Assert.IsFalse(subject.HasBackPaths, "No back paths to start");
			Assert.IsFalse(subject.HasForwardPaths, "No forward paths to start");
			Assert.IsTrue(subject.NodePath.IsEmpty, "NodePath starts as empty");
            Assert.IsNull(subject.SelectedNode, "SelectedNode starts as nulls");

			var path = MakePath();

            // Pushing is expected to notify both history flags, even though only HasBackPaths
            // changes value.
            var detector = PropertyChangeDetector.Create(subject)
                .Expect(x => x.HasBackPaths)
                .Expect(x => x.HasForwardPaths);

			subject.Push(path);

            detector.Check();

			Assert.AreEqual(path, subject.NodePath, "NodePath should be pushed path");
            Assert.IsNull(subject.SelectedNode, "Selected node should be null after pushing");
			Assert.IsFalse(subject.NodePath.IsEmpty, "NodePath not empty after pushing");
			Assert.IsTrue(subject.HasBackPaths, "No back paths after pushing path");
			Assert.IsFalse(subject.HasForwardPaths, "No forward after pushing");
		}

		[Test]
		public void PushBackForward()
		{
			Assert.IsFalse(subject.HasBackPaths, "No back paths to start");
			Assert.IsFalse(subject.HasForwardPaths, "No forward paths to start");
			Assert.IsTrue(subject.NodePath.IsEmpty, "NodePath starts as empty");
			Assert.IsNull(subject.SelectedNode, "SelectedNode starts as nulls");

			var path = MakePath();

			subject.Push(path);
			var pushNodePath = subject.NodePath;

            var backDetector = PropertyChangeDetector.Create(subject)
                .Expect(x => x.HasBackPaths)
                .Expect(x => x.HasForwardPaths);

			// History after one push is [empty, path]; Back returns to the empty start and makes
			// Forwards available.
			subject.Back();

            backDetector.Check();

			Assert.IsTrue(subject.NodePath.IsEmpty, "NodePath should be back to empty");
			Assert.IsNull(subject.SelectedNode, "Selected node should be back to null");
			Assert.IsFalse(subject.HasBackPaths, "No back paths after back");
			Assert.IsTrue(subject.HasForwardPaths, "Has forward after pushing");

            var forwardsDetector = PropertyChangeDetector.Create(subject)
                .Expect(x => x.HasBackPaths)
                .Expect(x => x.HasForwardPaths);

			subject.Forwards();

            forwardsDetector.Check();

			Assert.AreEqual(path, subject.NodePath, "NodePath should be pushed path");
			Assert.IsNull(subject.SelectedNode, "Selected node should be null after forwards (same as push)");
			Assert.IsTrue(subject.HasBackPaths, "No back paths after pushing path");
			Assert.IsFalse(subject.HasForwardPaths, "No forward after pushing");
		}


		[Test]
		public void PushPushBackBackForwardsForwards()
		{
			var path1 = MakePath();
			var path2 = MakePath();

			subject.Push(path1);
			subject.Push(path2);

			subject.Back();
			// History is [empty, path1, path2]; two Backs reach the empty start and two Forwards
			// return to path2, leaving one back step and no forward step.
			subject.Back();

			subject.Forwards();
			subject.Forwards();

			Assert.AreEqual(subject.NodePath, path2, "Should be back at path2 at the end");
			Assert.IsTrue(subject.HasBackPaths, "Can go back again");
			Assert.IsFalse(subject.HasForwardPaths, "No more forwards");
		}

		[Test]
		public void PushDisablesForward()
		{
			var path1 = MakePath();

			subject.Push(path1);

			subject.Back();

			Assert.IsTrue(subject.HasForwardPaths, "Has forward after back");

			var path2 = MakePath();
			// A push after Back discards the forward history, so path1 can no longer be reached
			// with Forwards.
			subject.Push(path2);

			Assert.IsFalse(subject.HasForwardPaths, "Forward should be disabled after push");
		}

		[Test]
		public void PushBackAndForwardMutateExistingNodePath()
		{
			// The NodePath instance is captured so the test can show that pushes rewrite its
			// contents rather than replace the object.
			var startNodePath = subject.NodePath;

			var detector = PropertyChangeDetector.Create(subject)
				.ExpectNoChange(x => x.NodePath);

			var path1 = MakePath();
			subject.Push(path1);
			detector.Check();
			Assert.AreSame(startNodePath, subject.NodePath, "NodePath should be same object");
            Assert.AreEqual(path1, subject.NodePath, "NodePath should be mutated to match pushed path");

			// Clears the notifications recorded so far so that the second push is checked on its
			// own.
			detector.ClearActual();

			var path2 = MakePath();
			subject.Push(path2);
			detector.Check();
			Assert.AreSame(startNodePath, subject.NodePath, "NodePath should be same object");
            Assert.AreEqual(path2, subject.NodePath, "NodePath should be mutated to match pushed path 2");
		}

		[Test]
		public void SetSelectedAndBack()
		{
			var path1 = MakePath();

			// Both children sit under the pushed path's bottom node but are never pushed, so
			// selecting them must leave NodePath untouched.
			var child1 = MakeChild(path1.Bottom, "firstSelection");
			var child2 = MakeChild(path1.Bottom, "secondSelection");

			subject.Push(path1);
			var path = subject.NodePath;

			// A selection change is expected to notify history flags too, because each selection
			// becomes a step that Back can undo, as the end of this test shows.
			var detector = PropertyChangeDetector.Create(subject)
				.Expect(x => x.SelectedNode)
				.Expect(x => x.SelectedNodes)
				.Expect(x => x.HasBackPaths)
				.Expect(x => x.HasForwardPaths)
				.Expect(x => x.PreviewButtonEnabled);

			subject.SelectedNode = child1;

			detector.Check();

			detector.ClearActual();

			Assert.AreSame(path, subject.NodePath, "NodePath should be same object");
			Assert.AreEqual(child1, subject.SelectedNode, "SelectedNode is as set");
			Assert.AreEqual(path1, subject.NodePath, "NodePath is unchanged");

			subject.SelectedNode = child2;

			detector.Check();

			Assert.AreSame(path, subject.NodePath, "NodePath should be same object.");
			Assert.AreEqual(child2, subject.SelectedNode, "SelectedNode is as set to new selection");
			Assert.AreEqual(path1, subject.NodePath, "NodePath is unchanged");

			// Back here undoes the second selection, restoring child1, while the path stays the
			// same.
			subject.Back();

			Assert.AreEqual(child1, subject.SelectedNode, "SelectedNode has return to previous selection after back");
			Assert.AreEqual(path1, subject.NodePath, "NodePath is unchanged");
		}

		[Test]
		public void DeleteBottom()
		{
			// Builds root then child; deleting the child must cut the current path to the root
			// alone and clear the selection.
			var path1 = MakePath(2);
			var root = (NodeStub)path1.Top;
			var child = (NodeStub)path1.Bottom;

			subject.Push(path1);
			Assert.AreEqual(path1, subject.NodePath, "After initial push");

			child.Delete();
			Assert.AreEqual(1, subject.NodePath.Count, "Path should have been truncated when bottom node was deleted");
			Assert.IsNull(subject.SelectedNode);
		}

		[Test]
		[TestCase(0, TestName = "Top")]
		[TestCase(1, TestName = "Middle")]
		[TestCase(2, TestName = "Bottom")]
		public void DeleteNodeInCurrentPath(int indexToDelete)
		{
            // Arrange
			var path3 = MakePath(3);
			var nodeToDelete = (NodeStub)path3[indexToDelete];
            // Deleting index i leaves i nodes, with the node just above the deleted one at the
            // bottom. In a root-child-child path, deleting index 1 leaves one node with path3[0]
            // at the bottom, and deleting index 0 leaves an empty path whose Bottom is null.
            var expectedBottomNode = indexToDelete > 0 ? path3[indexToDelete - 1] : null;
			var root = (NodeStub)path3.Top;
			var child2 = (NodeStub)path3.Bottom;

			subject.Push(path3);
			Assert.AreEqual(path3, subject.NodePath, "After initial push");

            // Act
			nodeToDelete.Delete();

            // Assert
			Assert.AreEqual(indexToDelete, subject.NodePath.Count, "Path should have been truncated when node was deleted");
			Assert.AreEqual(expectedBottomNode, subject.NodePath.Bottom, "Path should have been truncated to the node before the deleted node");
			Assert.IsNull(subject.SelectedNode);
		}

		[Test]
		[TestCase(0, TestName = "Top")]
		[TestCase(1, TestName = "Middle")]
		[TestCase(2, TestName = "Bottom")]
		public void DeleteNodeInBackPath(int indexToDelete)
		{
            // Arrange
			var path3 = MakePath(3);
			var nodeToDelete = (NodeStub)path3[indexToDelete];
            var expectedBottomNode = indexToDelete > 0 ? path3[indexToDelete - 1] : null;
			var root = (NodeStub)path3.Top;
			var child2 = (NodeStub)path3.Bottom;

			subject.Push(path3);

			// An unrelated fresh path becomes current, so the deleted node lives only in the back
			// history and the truncation shows up after Back.
			var path1 = MakePath(1);
			subject.Push(path1);

            Assert.AreEqual(path1, subject.NodePath, "Expect latest push to be current nodepath");

			nodeToDelete.Delete();

			subject.Back();

            // Assert
			Assert.AreEqual(indexToDelete, subject.NodePath.Count, "Path should have been truncated when node was deleted");
			Assert.AreEqual(expectedBottomNode, subject.NodePath.Bottom, "Path should have been truncated to the node before the deleted node");
			Assert.IsNull(subject.SelectedNode);
		}

		/// <summary>
		/// TestCase alone marks this as a test and supplies the search term.
		/// </summary>
		[TestCase("My search term")]
		public void Search(string searchTerm)
		{
			// The result is arranged before searching; the root mock returns it only for this
			// exact term.
			var mock = ExpectSearchLocal(searchTerm);

			subject.SearchContext.SearchText = searchTerm;
			subject.Search();

			// A search is expected to place its result node at the top of NodePath and keep the
			// typed text and type in SearchContext.
			AssertShowingSearch(searchTerm, mock, SearchType.Local);
		}

		[Test]
		public void BackRestoresSearch()
		{
			var first = "Search term 1";
			// Both results are arranged up front; each term maps to its own mock, so the test can
			// tell which search is being shown.
			var firstMock = ExpectSearchLocal(first);
			var second = "Search term 2";
			var secondMock = ExpectSearchLocal(second);

			subject.SearchContext.SearchText = first;
			subject.Search();

			subject.SearchContext.SearchText = second;
			subject.Search();

			AssertShowingSearch(second, secondMock, SearchType.Local, "after second search");

			subject.Back();

			AssertShowingSearch(first, firstMock, SearchType.Local, "after back");
		}

		[Test]
		public void SearchChangingTypes()
		{
			var first = "Search term 1";
			var firstMock = ExpectSearchLocal(first);
			var second = "Search term 2";
			var secondMock = ExpectSearchServer(second);
			var third = "Search term 3";
			var thirdMock = ExpectSearchLocal(third);

			subject.SearchContext.SearchText = first;
			subject.Search();

			AssertShowingSearch(first, firstMock, SearchType.Local, "after second search");

			subject.SearchContext.SearchText = second;
			// Switching to the server context routes the search to the root's SearchServer and
			// reports SearchType.Server.
			subject.SearchContext.IsServerContext = true;
			subject.Search();

			AssertShowingSearch(second, secondMock, SearchType.Server, "after second search");

			subject.SearchContext.SearchText = third;
			subject.SearchContext.IsLocalContext = true;
			subject.Search();

			AssertShowingSearch(third, thirdMock, SearchType.Local, "after third search");

			// Each Back must restore both the text and the search type of the earlier search, not
			// just its result node.
			subject.Back();

			AssertShowingSearch(second, secondMock, SearchType.Server, "after first back");

			subject.Back();

			AssertShowingSearch(first, firstMock, SearchType.Local, "after second back");
		}

		[Test]
		public void BackToNodeSearchKeepsItsRoot()
		{
			// A folder mock is the only node in the pushed path, so the later node search runs
			// from it.
			var folder = Substitute.For<INode>();
			folder.IsFolder.Returns(true);
			var path = new NodePath(true);
			path.Push(folder);
			subject.Push(path);

			// A search from the folder makes it the root; a node search from the results goes below it.
			subject.SearchContext.SearchText = "first";
			// The returned node is not needed; arranging it only lets the first search run.
			ExpectSearchLocal("first");
			subject.Search();
			var second = "Search term 2";
			var secondMock = Substitute.For<INode>();
			secondMock.Title.Returns(second);
			secondMock.IsSearchNode.Returns(true);
			secondMock.SearchType.Returns(SearchType.Node);
			// The node search is answered by the folder mock itself, not the data store's root.
			folder.Search(second).Returns(secondMock);
			subject.SearchContext.SearchText = second;
			subject.SearchContext.IsNodeContext = true;
			subject.Search();

			// Pushing and stepping back again checks that Back restores the node search with its
			// root still set to the folder.
			subject.Push(path);
			subject.Back();

			AssertShowingSearch(second, secondMock, SearchType.Node, "after back");
			Assert.AreSame(folder, subject.SearchContext.NodeSearchRoot);
		}

		/// <summary>
		/// Builds a linked chain of NodeStub nodes and pushes each onto a new path in order. A
		/// depth below 1 gives an empty path, and depth 3 gives root, child, child, each with a
		/// unique numbered title.
		/// </summary>
		NodePath MakePath(int depth = 1)
		{
			var path = new NodePath(true);
			if (depth < 1) return path;
			var current = new NodeStub { Title = NextNodeTitle("root") };
			path.Push(current);
			for (int i = 1; i < depth; i++)
			{
				current = MakeChild(current, NextNodeTitle("child"));
				path.Push(current);
			}
			return path;
		}

		/// <summary>
		/// The direct cast throws if the parent is not a NodeStub, so this helper works only with
		/// stub nodes.
		/// </summary>
		static NodeStub MakeChild(INode node, string title)
		{
			var result = new NodeStub { Title = title };
			((NodeStub)node).AddChild(result);
			return result;
		}

		string NextNodeTitle(string prefix = "Node")
		{
			// Post-increment returns the current number and then advances it, so consecutive calls
			// give prefix0, prefix1 and so on.
			return prefix + nextNodeId++;
		}

		void AssertShowingSearch(string expectedSearchTerm, INode expectedSearchNode, SearchType expectedSearchType, string messageSuffix = "")
		{
			var topNode = subject.NodePath.Top;
			// AreSame requires the exact mock instance, not just an equal node; the suffix names
			// the step in failure messages.
			Assert.AreSame(expectedSearchNode, subject.NodePath.Top, "NodePath.Top not same {0}", messageSuffix);
			Assert.AreEqual(expectedSearchTerm, subject.SearchContext.SearchText, "SearchText does not match {0}", messageSuffix);
			Assert.AreEqual(expectedSearchType, subject.SearchContext.SearchType, "SearchType does not match {0}", messageSuffix);
		}

		/// <summary>
		/// Prepares a local search result flagged as a search node; only a SearchLocal call with
		/// this exact term returns it.
		/// </summary>
		INode ExpectSearchLocal(string searchTerm)
		{
            var mockNode = Substitute.For<INode>();
			mockNode.Title.Returns(searchTerm);
            mockNode.IsSearchNode.Returns(true);
            mockNode.SearchType.Returns(SearchType.Local);
			rootNodeMock.SearchLocal(searchTerm).Returns(mockNode);
			return mockNode;
		}

		/// <summary>
		/// Same as ExpectSearchLocal, but for the root's SearchServer and with SearchType.Server.
		/// </summary>
		INode ExpectSearchServer(string searchTerm)
		{
            var mockNode = Substitute.For<INode>();
			mockNode.Title.Returns(searchTerm);
            mockNode.IsSearchNode.Returns(true);
            mockNode.SearchType.Returns(SearchType.Server);
			rootNodeMock.SearchServer(searchTerm).Returns(mockNode);
			return mockNode;
		}

	}
}
