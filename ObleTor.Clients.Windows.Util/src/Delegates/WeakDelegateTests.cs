namespace ObleTor.Clients.Windows.Util.Delegates
{
	using System;
	using NUnit.Framework;

	[TestFixture]
	class WeakDelegateTests
	{
		/// <summary>
		/// The finalizer reports collection through onFinalize, which lets the tests see that a
		/// weak delegate did not keep the stub alive.
		/// </summary>
		private class TargetStub
		{
			private Action onTargetMethod;
			private Action onFinalize;

			public TargetStub(Action onTargetMethod, Action onFinalize)
			{
				this.onTargetMethod = onTargetMethod;
				this.onFinalize = onFinalize;
			}

			~TargetStub()
			{
				onFinalize();
			}

			public void TargetMethod()
			{
				onTargetMethod.Invoke();
			}

			public void OneArgumentTargetMethod(int i)
			{
				onTargetMethod.Invoke();
			}

			public static void StaticMethod()
			{
			}

			public static void OneArgumentTargetStaticMethod(int i)
			{
			}
		}

		[Test]
		public void DelegateWithZeroArguments()
		{
			bool targetMethodCalled = false;
			bool finalized = false;
			// The stub is created inline so no local variable keeps it reachable.
			var weakDelegate = WeakDelegate.Create(new TargetStub(
					onTargetMethod: () => { targetMethodCalled = true; },
					onFinalize: () => { finalized = true; }
				).TargetMethod);

			weakDelegate();

			Assert.IsTrue(targetMethodCalled, "Target method should have been called");
			CollectAndWaitForFinalizers();
			Assert.IsTrue(finalized, "Target should have been finalized even though weak delegate exists");
			// A call after collection must not throw.
			weakDelegate();
		}

		[Test]
		public void DelegateWithOneArgument()
		{
			bool targetMethodCalled = false;
			bool finalized = false;
			var weakDelegate = WeakDelegate.Create<int>(new TargetStub(
					onTargetMethod: () => { targetMethodCalled = true; },
					onFinalize: () => { finalized = true; }
				).OneArgumentTargetMethod);

			weakDelegate(1);

			Assert.IsTrue(targetMethodCalled, "Target method should have been called");
			CollectAndWaitForFinalizers();
			Assert.IsTrue(finalized, "Target should have been finalized even though weak delegate exists");
			// As with the parameterless delegate, a call after collection must do nothing and must
			// not throw.
			weakDelegate(1);
		}

		/// <summary>
		/// The event is an instance field, so the fixture, not the stub, owns the subscription
		/// list.
		/// </summary>
		private event Action testEvent;

		[Test]
		public void CollectableWhileBoundToEvent()
		{
			bool targetMethodCalled = false;
			bool finalized = false;
			var weakDelegate = WeakDelegate.Create(new TargetStub(
					onTargetMethod: () => { targetMethodCalled = true; },
					onFinalize: () => { finalized = true; }
				).TargetMethod);
			// The event holds the WeakDelegate, not the stub, so the stub can still be collected.
			testEvent += weakDelegate;
			testEvent();

			Assert.IsTrue(targetMethodCalled, "Target method should have been called");
			CollectAndWaitForFinalizers();
			Assert.IsTrue(finalized, "Target should have been finalized even though weak delegate exists");
			// The event still holds the WeakDelegate, which finds its target gone, so the call
			// does nothing.
			testEvent();
		}

		[Test]
		public void CreateReturnsUnalteredDelegateForStatic()
		{
			var action = new Action(TargetStub.StaticMethod);
			var weakAction = WeakDelegate.Create(action);

			// AreSame checks reference identity, so a wrapper around the same static method would
			// fail this test.
			Assert.AreSame(action, weakAction, "Should return unaltered action for a static method");
		}

		[Test]
		public void CreateReturnsUnalteredDelegateForOneArgumentStatic()
		{
			var action = new Action<int>(TargetStub.OneArgumentTargetStaticMethod);
			var weakAction = WeakDelegate.Create(action);

			Assert.AreSame(action, weakAction, "Should return unaltered action for a static method");
		}

		private static void CollectAndWaitForFinalizers()
		{
			GC.Collect();
			// Waiting for finalizers ensures the finalized flag is set before the assert reads it.
			GC.WaitForPendingFinalizers();
		}
	}
}
