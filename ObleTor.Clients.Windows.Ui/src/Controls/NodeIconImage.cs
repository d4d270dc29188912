using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ObleTor.Clients.Windows.Ui.Converters;
using System.ComponentModel;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// An Image that queries the OS for a given node's icon.
    /// </summary>
    internal class NodeIconImage : Image
    {
        private static readonly DependencyPropertyDescriptor widthDescriptor = DependencyPropertyDescriptor.FromProperty(WidthProperty, typeof(Image));
        private static readonly DependencyPropertyDescriptor heightDescriptor = DependencyPropertyDescriptor.FromProperty(HeightProperty, typeof(Image));

        public NodeIconImage()
        {
            // Source, visibility and stretch bindings are rebuilt on every DataContext change.
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(OnDataContextChanged);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            widthDescriptor.RemoveValueChanged(this, OnSizeChanged);
            heightDescriptor.RemoveValueChanged(this, OnSizeChanged);
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Bind to this's DataContext input.
            var dataBinding = new Binding() { Source = e.NewValue, Converter = new NodeIconConverter() };
            // Source is the context object itself, and no size parameter is given, so the
            // converter falls back to Size.Large.
            SetBinding(SourceProperty, dataBinding);

            // Hide icon when loading.
            var loadingBinding = new Binding("LoadingInfo.IsLoading") { Source = e.NewValue, Converter = new BoolToVisibilityConverter() { TrueValue = Visibility.Hidden, FalseValue = Visibility.Visible } };
            SetBinding(VisibilityProperty, loadingBinding);

            // Stretch if width or height are involved.
            UpdateStretchBinding();
            // The static descriptors keep a reference to this image until OnUnloaded removes the
            // handlers. Those of an earlier DataContext are removed first.
            widthDescriptor.RemoveValueChanged(this, OnSizeChanged);
            heightDescriptor.RemoveValueChanged(this, OnSizeChanged);
            widthDescriptor.AddValueChanged(this, OnSizeChanged);
            heightDescriptor.AddValueChanged(this, OnSizeChanged);
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            UpdateStretchBinding();
        }

        private void UpdateStretchBinding()
        {
            // The converter captures Width and Height when it is created, so it must be rebuilt
            // whenever either changes. An unset size is NaN.
            var stretchBinding = new Binding(SourceProperty.Name) { Source = this, Converter = new ImageStretchConverter() { MaxWidth = Width, MaxHeight = Height } };
            SetBinding(StretchProperty, stretchBinding);
        }
    }
}
