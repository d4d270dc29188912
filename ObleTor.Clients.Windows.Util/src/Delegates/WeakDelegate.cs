/*
 * Wraps instance delegates so the returned callback holds its target only through a weak reference
 * and does not keep it alive. Create passes null and static delegates through unchanged; otherwise
 * it returns a bound Invoke that forwards the arguments by reflection.
 */
namespace ObleTor.Clients.Windows.Util.Delegates
{
	using System;
	using System.Reflection;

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

			// A static method has no target that could be held weakly.
			if (delegate_.Target == null)
			{
				return delegate_;
			}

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
			// Once the target has been collected, the call does nothing and returns null.
			if (weakTarget.TryGetTarget(out target))
			{
				return method.Invoke(target, parameters);
			}
			else
			{
				return null;
			}
		}
	}
}
