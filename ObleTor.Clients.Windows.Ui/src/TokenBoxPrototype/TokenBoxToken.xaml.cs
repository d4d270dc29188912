/*
 * A single token's view. Each time TokenObject changes, its type name and value are written to the
 * console.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TokenBoxPrototype
{
	/// <summary>
	/// Interaction logic for TokenBoxToken.xaml
	/// </summary>
	public partial class TokenBoxToken : UserControl
	{
		public object TokenObject
		{
			get { return GetValue(TokenObjectProperty); }
			set	{ SetValue(TokenObjectProperty, value);	}
		}

		public static readonly DependencyProperty TokenObjectProperty =
			DependencyProperty.Register("TokenObject", typeof(object), typeof(TokenBoxToken), 
			new PropertyMetadata(null, OnTokenObjectChanged));

		public static void OnTokenObjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			((TokenBoxToken)dependencyObject).TokenObjectUpdated();
		}

		public void TokenObjectUpdated()
		{
			// A null object is printed as "null" rather than causing GetType to throw.
			Console.WriteLine("New token object for token type: " + (this.TokenObject == null ? "null" : this.TokenObject.GetType().ToString()));
			Console.WriteLine("Value: " + this.TokenObject);
		}

		public TokenBoxToken()
		{
			InitializeComponent();
		}
	}
}
