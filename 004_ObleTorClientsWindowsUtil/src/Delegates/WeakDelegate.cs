namespace ObleTor.Clients.Windows.Util.Delegates
{
	using System;
	using System.Reflection;
	using NUnit.Framework;

    /// <summary>
    /// Holds the target only weakly, so a subscription does not keep it alive. Once it is
    /// collected, calls do nothing.
    /// </summary>
    public class WeakDelegate
	{
		private WeakReference<object> weakTarget;
		private MethodInfo method;

		public static Action Create(Action delegate_)
		{
			if (delegate_ == null)
			{
				return null;
			}

			// A static method has no target to hold, so the delegate is returned unchanged.
			if (delegate_.Target == null)
			{
				return delegate_;
			}

			// The returned delegate keeps this WeakDelegate alive, but not the target.
			return new WeakDelegate(delegate_).Invoke;
		}

		public static Action<T> Create<T>(Action<T> delegate_)
		{
			if (delegate_ == null)
			{
				return null;
			}

			if (delegate_.Target == null)
			{
				return delegate_;
			}

			return new WeakDelegate(delegate_).Invoke<T>;
		}

		private WeakDelegate(Delegate delegate_)
		{
			Assertions.Assert.IsNotNull(delegate_.Target, "WeakDelegate not necessary for static delegates");
			weakTarget = new WeakReference<object>(delegate_.Target);
			// Target and Method describe only the last entry of a multicast delegate, so only
			// single-method delegates keep their full behavior.
			method = delegate_.Method;
		}

		private void Invoke()
		{
			DynamicInvoke(new object[0]);
		}

		private void Invoke<T>(T p)
		{
			DynamicInvoke(new object[] {p});
		}

		private object DynamicInvoke(object[] parameters)
		{
			object target;
			// After the target is collected the call is dropped silently and returns null.
			if (weakTarget.TryGetTarget(out target))
			{
				// Exceptions from the target arrive wrapped in TargetInvocationException.
				return method.Invoke(target, parameters);
			}
			else
			{
				return null;
			}
		}
	}

	[TestFixture]
	class WeakDelegateTests
	{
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
			weakDelegate(1);
		}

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
			testEvent();
		}

		[Test]
		public void CreateReturnsUnalteredDelegateForStatic()
		{
			var action = new Action(TargetStub.StaticMethod);
			var weakAction = WeakDelegate.Create(action);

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
