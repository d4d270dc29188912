namespace ObleTor.Clients.Windows.Util.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Calls a handler with the source whenever the named property of the source changes.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T source;
        private readonly Dictionary<string, Action<T>> handlers = new Dictionary<string, Action<T>>();

        /// <summary>
        /// Nothing is subscribed yet. The source event is hooked only when the first handler is
        /// registered.
        /// </summary>
        public PropertyObserver(T source)
        {
            this.source = source;
        }

        /// <summary>
        /// Registering a property again replaces its handler. The source is subscribed only when
        /// the count goes from 0 to 1, so there is a single subscription however many handlers
        /// exist.
        /// </summary>
        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> property, Action<T> handler)
        {
            if (handlers.Count == 0)
            {
                source.PropertyChanged += OnPropertyChanged;
            }
            handlers[GetPropertyName(property)] = handler;
            return this;
        }

        public PropertyObserver<T> UnregisterHandler(Expression<Func<T, object>> property)
        {
            // The source is unsubscribed only when the last handler goes. Removing a property that
            // was never registered changes nothing.
            if (handlers.Remove(GetPropertyName(property)) && handlers.Count == 0)
            {
                source.PropertyChanged -= OnPropertyChanged;
            }
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Under INotifyPropertyChanged, a null or empty name means all properties changed, so
            // every handler runs.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                // The handlers are copied first, so a handler can register or unregister without
                // breaking the loop.
                foreach (var handler in new List<Action<T>>(handlers.Values))
                {
                    handler(source);
                }
            }
            else
            {
                Action<T> handler;
                if (handlers.TryGetValue(e.PropertyName, out handler))
                {
                    handler(source);
                }
            }
        }

        /// <summary>
        /// Accepts p =&gt; p.Name, and also the Convert node that wraps a value-type property boxed
        /// to object.
        /// </summary>
        private static string GetPropertyName(Expression<Func<T, object>> property)
        {
            var body = property.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            // Any other expression shape throws InvalidCastException here.
            return ((MemberExpression)body).Member.Name;
        }
    }
}
