/*
 * Raises PropertyChanged with a property name taken from a lambda such as x => x.Name rather than
 * from a string literal. Both Raise overloads do nothing when no handler is attached. The overload
 * without a lambda passes a null name, which signals that all properties changed. GetPropertyInfo
 * accepts only a lambda whose body directly reads a property of TSource or one of its base types.
 */
namespace ObleTor.Clients.Windows.Util.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Reflection;

    public static class PropertyChangedEventHandlerExtensions
    {
        public static void Raise<TSource, TProperty>(
            this PropertyChangedEventHandler eventHandler,
            TSource source, Expression<Func<TSource, TProperty>> propertyLambda)
                where TSource : INotifyPropertyChanged
        {
            if (eventHandler != null)
            {
                // A null lambda reaches this point only through the single-argument overload.
                var handler = propertyLambda == null ? null : GetPropertyInfo(source, propertyLambda).Name;
                eventHandler(source, new PropertyChangedEventArgs(handler));
            }
        }

        /// <summary>
        /// Raises a property change event for any property
        /// </summary>
        public static void Raise<TSource>(
            this PropertyChangedEventHandler eventHandler,
            TSource source)
                where TSource : INotifyPropertyChanged
        {
            // int is an arbitrary type argument, because the null lambda is never examined.
            Raise<TSource, int>(eventHandler, source, null);
        }

        public static PropertyInfo GetPropertyInfo<TSource, TProperty>(
            TSource source,
            Expression<Func<TSource, TProperty>> propertyLambda)
        {
            Type type = typeof(TSource);

            // Method calls and conversions such as x => (object)x.Id are not member accesses and
            // fail here.
            var member = propertyLambda.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException(string.Format(
                    "Expression '{0}' refers to a method, not a property.",
                    propertyLambda.ToString()));

            var propInfo = member.Member as PropertyInfo;
            if (propInfo == null)
                throw new ArgumentException(string.Format(
                    "Expression '{0}' refers to a field, not a property.",
                    propertyLambda.ToString()));

            // This rejects chains such as x => x.Child.Name when Child's type is unrelated to
            // TSource.
            if (type != propInfo.ReflectedType &&
                !type.IsSubclassOf(propInfo.ReflectedType))
                throw new ArgumentException(string.Format(
                    "Expresion '{0}' refers to a property that is not from type {1}.",
                    propertyLambda.ToString(),
                    type));

            return propInfo;
        }
    }
}
