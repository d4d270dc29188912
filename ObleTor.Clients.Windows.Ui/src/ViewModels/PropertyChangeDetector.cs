/*
 * Records which property names a source object reports through PropertyChanged and checks them
 * against the expectations set up beforehand, using NUnit assertions. Create or the constructor
 * subscribes to the source at once, so only changes raised after construction are recorded. Expect
 * and ExpectNoChange each turn a property lambda into a name and return the detector so calls can
 * be chained. Check should run after the code under test has acted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NUnit.Framework;

namespace ObleTor.Clients.Windows.Ui.ViewModels {
	class PropertyChangeDetector {

		/// <summary>
		/// Lets the compiler infer TSource from the argument, so callers need not write the type.
		/// </summary>
		public static PropertyChangeDetector<TSource> Create<TSource>(TSource source)
			where TSource : INotifyPropertyChanged {
			return new PropertyChangeDetector<TSource>(source);
		}
	}

	partial class PropertyChangeDetector<TSource>
		where TSource : INotifyPropertyChanged {
		private ISet<string> expectedProperties;
		private ISet<string> unexpectedProperties;
		private TSource source;

		public PropertyChangeDetector(TSource source) {
			actualProperties = new HashSet<string>();
			this.source = source;
			// The handler stays attached for the detector's lifetime; nothing here removes it.
			source.PropertyChanged += OnPropertyChanged;
		}

		public PropertyChangeDetector<TSource> Expect<TProperty>(Expression<Func<TSource, TProperty>> propertyLambda) {
			if (expectedProperties == null) {
				expectedProperties = new HashSet<string>();
			}
			expectedProperties.Add(GetPropertyInfo(source, propertyLambda).Name);
			return this;
		}

		public PropertyChangeDetector<TSource> ExpectNoChange<TProperty>(Expression<Func<TSource, TProperty>> propertyLambda) {
			if (unexpectedProperties == null) {
				unexpectedProperties = new HashSet<string>();
			}
			unexpectedProperties.Add(GetPropertyInfo(source, propertyLambda).Name);
			return this;
		}

		public void Check() {
			if (expectedProperties != null) {
				// The actual and expected sets must match exactly, so any extra or missing
				// property name fails; a property raised twice still counts once.
				CollectionAssert.AreEquivalent(expectedProperties, actualProperties, "Expected events did not match");
			}
			if (unexpectedProperties != null) {
				// Fails on the first recorded name that appears among the names expected not to
				// change.
				foreach (var prop in actualProperties) {
					CollectionAssert.DoesNotContain(unexpectedProperties, prop, "Unexpected event occured");
				}
			}
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
			actualProperties.Add(e.PropertyName);
		}

		private PropertyInfo GetPropertyInfo<TProperty>(TSource source, Expression<Func<TSource, TProperty>> propertyLambda) {
			Type type = typeof(TSource);

			var member = propertyLambda.Body as MemberExpression;
			if (member == null) {
				throw new ArgumentException(string.Format(
					"Expression '{0}' refers to a method, not a property.",
					propertyLambda.ToString()));
			}

			var propInfo = member.Member as PropertyInfo;
			if (propInfo == null) {
				throw new ArgumentException(string.Format(
					"Expression '{0}' refers to a field, not a property.",
					propertyLambda.ToString()));
			}

			// Passes when TSource is the type reporting the property or derives from it; otherwise
			// the lambda names a property of another type.
			if (type != propInfo.ReflectedType &&
				 !type.IsSubclassOf(propInfo.ReflectedType)) {
				throw new ArgumentException(string.Format(
					"Expresion '{0}' refers to a property that is not from type {1}.",
					propertyLambda.ToString(),
					type));
			}

			return propInfo;
		}

		#region Testing the Tests
		/// <summary>
		/// Empties the recorded names so one detector can check a second action.
		/// </summary>
		internal void ClearActual() {
			actualProperties.Clear();
		}
		#endregion
	}

}
