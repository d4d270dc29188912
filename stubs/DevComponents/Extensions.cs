// Stand-in for parts of the DevComponents WPF control library that were not shipped with this
// project: the extension methods and small helpers its shipped files call.
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;

    public static class VisualTreeExtensions
    {
        public static T GetVisualParent<T>(this DependencyObject element, DependencyObject stopAt = null, bool includeSelf = false) where T : DependencyObject
        {
            var current = includeSelf ? element : GetParent(element);
            while (current != null && current != stopAt)
            {
                if (current is T)
                    return (T)current;
                current = GetParent(current);
            }
            return null;
        }

        public static T GetFirstDescendent<T>(this DependencyObject element) where T : DependencyObject
        {
            return GetVisuals<T>(element, null).FirstOrDefault();
        }

        public static IEnumerable<T> GetVisuals<T>(this DependencyObject element, Func<DependencyObject, bool> descend) where T : DependencyObject
        {
            int count = element is Visual ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                    yield return (T)child;
                if (descend == null || descend(child))
                {
                    foreach (var grandChild in GetVisuals<T>(child, descend))
                        yield return grandChild;
                }
            }
        }

        public static T HitTestForOne<T>(this UIElement element, Point point) where T : DependencyObject
        {
            return new HitTestHelper<T>().FindOne(element, point, null);
        }

        public static bool IsContextMenuOpenWithin(this FrameworkElement element)
        {
            if (element.ContextMenu != null && element.ContextMenu.IsOpen)
                return true;
            return GetVisuals<FrameworkElement>(element, null).Any(e => e.ContextMenu != null && e.ContextMenu.IsOpen);
        }

        public static void FocusOn(this UIElement element)
        {
            element.Focus();
            Keyboard.Focus(element);
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }

    public class HitTestHelper<T> where T : DependencyObject
    {
        public T FindOne(UIElement element, Point point, Func<T, bool> filter)
        {
            var hit = element.InputHitTest(point) as DependencyObject;
            var found = hit == null ? null : hit.GetVisualParent<T>(null, true);
            return found != null && (filter == null || filter(found)) ? found : null;
        }
    }

    public static class DependencyPropertyExtensions
    {
        public static bool IsUnsetValue(this DependencyProperty property, DependencyObject element, bool includeDefaultStyle)
        {
            return includeDefaultStyle
                ? property.IsUnsetValue(element, BaseValueSource.Default, BaseValueSource.DefaultStyle, BaseValueSource.DefaultStyleTrigger)
                : property.IsUnsetValue(element, BaseValueSource.Default);
        }

        public static bool IsUnsetValue(this DependencyProperty property, DependencyObject element, params BaseValueSource[] unsetSources)
        {
            return unsetSources.Contains(DependencyPropertyHelper.GetValueSource(element, property).BaseValueSource);
        }
    }

    public static class BindingExtension
    {
        public static BindingExpressionBase Bind(this DependencyObject target, DependencyProperty property, object source, DependencyProperty sourceProperty)
        {
            return Bind(target, property, source, new PropertyPath(sourceProperty), BindingMode.OneWay);
        }

        public static BindingExpressionBase Bind(this DependencyObject target, DependencyProperty property, object source, string path, BindingMode mode = BindingMode.OneWay)
        {
            return Bind(target, property, source, new PropertyPath(path), mode);
        }

        public static BindingExpressionBase Bind(this DependencyObject target, DependencyProperty property, object source, string path, BindingMode mode,
            IValueConverter converter, object converterParameter, UpdateSourceTrigger updateSourceTrigger,
            bool validatesOnDataErrors, bool validatesOnExceptions, bool notifyOnValidationError, string stringFormat)
        {
            var binding = new Binding(path)
            {
                Source = source, Mode = mode, Converter = converter, ConverterParameter = converterParameter,
                UpdateSourceTrigger = updateSourceTrigger, ValidatesOnDataErrors = validatesOnDataErrors,
                ValidatesOnExceptions = validatesOnExceptions, NotifyOnValidationError = notifyOnValidationError,
                StringFormat = stringFormat
            };
            return BindingOperations.SetBinding(target, property, binding);
        }

        private static BindingExpressionBase Bind(DependencyObject target, DependencyProperty property, object source, PropertyPath path, BindingMode mode)
        {
            return BindingOperations.SetBinding(target, property, new Binding { Source = source, Path = path, Mode = mode });
        }
    }

    public static class ObjectExtensions
    {
        public static object GetPropertyValue(this object item, string path)
        {
            object value = item;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                    return null;
                var property = System.ComponentModel.TypeDescriptor.GetProperties(value)[name];
                value = property == null ? null : property.GetValue(value);
            }
            return value;
        }

        public static bool HasItems(this IEnumerable items)
        {
            return items.Cast<object>().Any();
        }
    }

    public static class TypeExtensions
    {
        public static bool IsList(this Type type)
        {
            return typeof(IList).IsAssignableFrom(type);
        }

        public static object DefaultValue(this Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    public static class DispatcherExtensions
    {
        public static void SchedualInvoke(this Dispatcher dispatcher, TimeSpan delay, Delegate method, params object[] args)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                method.DynamicInvoke(args);
            };
            timer.Start();
        }

        public static DispatcherOperation ScheduleInvoke(this Dispatcher dispatcher, Delegate method, params object[] args)
        {
            return dispatcher.BeginInvoke(method, DispatcherPriority.Background, args);
        }
    }

    public static class DispatcherHelper
    {
        public static void WaitForPriority(DispatcherPriority priority)
        {
            Dispatcher.CurrentDispatcher.Invoke(new Action(() => { }), priority);
        }
    }

    public static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        public static void RemoveMaximizeAndMinimizeButtons(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
    }

    public static class VisualStyleManager
    {
        public static readonly DependencyProperty VisualStyleProperty = DependencyProperty.RegisterAttached(
            "VisualStyle", typeof(string), typeof(VisualStyleManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetEffectiveVisualStyle(DependencyObject element)
        {
            return (string)element.GetValue(VisualStyleProperty);
        }

        public static void SetVisualStyle(DependencyObject element, string value)
        {
            element.SetValue(VisualStyleProperty, value);
        }
    }

    public static class ValidationErrorAdorner
    {
        public static void RegisterClassErrorAdorner(Type type)
        {
        }
    }
}
