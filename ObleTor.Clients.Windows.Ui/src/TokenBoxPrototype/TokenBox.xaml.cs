/*
 * A user control that collects objects as removable tokens. As text is typed into Input, matching
 * objects are fetched from TokenAutocomplete and shown in its drop-down. When SelectedObject
 * changes to a non-null value, that object is added to Objects unless already present, and the
 * selection is cleared. The delete command removes its parameter from Objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfControls;

namespace TokenBoxPrototype
{
	/// <summary>
	/// Interaction logic for TokenBox.xaml
	/// </summary>
	public partial class TokenBox : UserControl, ISuggestionProvider
	{
		public ObservableCollection<object> Objects
		{
			get { return (ObservableCollection<object>)GetValue(ObjectsProperty); }

			set
			{
				SetValue(ObjectsProperty, value);
			}
		}

		/// <summary>
		/// Two-way binding by default, so a bound source receives the collection that the control
		/// edits.
		/// </summary>
		public static readonly DependencyProperty ObjectsProperty =
			DependencyProperty.Register("Objects", typeof(ObservableCollection<object>), typeof(TokenBox), new FrameworkPropertyMetadata() { BindsTwoWayByDefault = true });

		public Control.ITokenAutocomplete TokenAutocomplete
		{
			get { return (Control.ITokenAutocomplete)GetValue(AutocompleteProperty); }
			set
			{
				SetValue(AutocompleteProperty, value);
			}
		}

		public static readonly DependencyProperty AutocompleteProperty =
			DependencyProperty.Register("TokenAutocomplete", typeof(Control.ITokenAutocomplete), typeof(TokenBox));

		public object SelectedObject
		{
			get { return GetValue(SelectedObjectProperty); }
			set 
			{ 
				SetValue(SelectedObjectProperty, value);
			}
		}

		/// <summary>
		/// This also fires when the value is reset to null; AddTokenForSelectedObject then returns
		/// without doing anything.
		/// </summary>
		public static void OnSelectedObjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			((TokenBox)dependencyObject).AddTokenForSelectedObject();
		}

		public static readonly DependencyProperty SelectedObjectProperty =
			DependencyProperty.Register("SelectedObject", typeof(Object), typeof(TokenBox),
			new PropertyMetadata(null, OnSelectedObjectChanged));

		public TokenBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Dispatcher.Invoke runs synchronously so the dependency property can be read on the UI
		/// thread. If no TokenAutocomplete is set, the result is an empty list.
		/// </summary>
		public IEnumerable GetSuggestions(string filter)
		{
			List<object> result = new List<object>();
			this.Dispatcher.Invoke(() =>
			{
				var source = TokenAutocomplete;

				if (source == null)
					return;

				result = source.ObjectsMatchingInput(filter);
			});
			return result;
		}

		public void AddTokenForSelectedObject()
		{
			// The work is queued with BeginInvoke so that clearing SelectedObject happens outside
			// the current change callback. That clear raises the callback again, and the queued
			// action it creates stops at the null check. Objects must not be null at this point.
			this.Dispatcher.BeginInvoke(
				new Action( () =>
				{
					object item = SelectedObject;

					if (item == null)
						return;

					if(!Objects.Contains(item))
						Objects.Add(item);

					SelectedObject = null;
				} ) );
		}
		/// <summary>
		/// Offers the suggestions for what is typed so far.
		/// </summary>
		private void Input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Suggestions are skipped when the text changed because an item was picked, and when
			// the text is empty.
			if (Input.SelectedItem != null || string.IsNullOrEmpty(Input.Text))
				return;
			Input.ItemsSource = GetSuggestions(Input.Text);
			Input.IsDropDownOpen = Input.HasItems;
		}

		/// <summary>
		/// The command parameter is the token's object. Removing an object that is not in the
		/// collection has no effect.
		/// </summary>
		private void TokenBox_Delete(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Since we removed targetting the remove button and we removed
			// the button multi-bind handler we need a new way to get the parameter
			Objects.Remove(e.Parameter);
		}
	}
}
