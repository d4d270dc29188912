/*
 * Dialog window modelled on the standard message box, with up to three buttons. Its content comes
 * from a MessageBoxExViewModel, which it either builds from the usual message box arguments or
 * takes ready-made, and the model also serves as the DataContext. Each button handler turns its
 * position into a MessageBoxResult, based on the model's button layout, and then closes the
 * window. The caller reads Result after the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.Controls
{
	/// <summary>
	///     Interaction logic for MessageBoxExView.xaml
	/// </summary>
	public partial class MessageBoxExView
	{
		#region Constructors

		public MessageBoxExView ( string messageBoxText , string caption , MessageBoxButton button ,
		                          MessageBoxImage icon ,
		                          MessageBoxResult defaultResult , MessageBoxOptions options )
		{
			InitializeComponent ( );
			Model               = new MessageBoxExViewModel ( messageBoxText , caption , button , icon , defaultResult , options );
			DataContext         = Model;
		}

		public MessageBoxExView ( MessageBoxExViewModel viewModel )
		{
			InitializeComponent ( );

			Model       = viewModel;
			DataContext = Model;
		}

		#endregion

		#region Properties

		#region Public Properties

		/// <summary>
		/// Keeps its default value of None until a button sets it, so closing the window any other
		/// way reads as None.
		/// </summary>
		public MessageBoxResult Result { get; private set; }

		#endregion

		#region Private Properties

		private MessageBoxExViewModel Model { get; set; }

		#endregion

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs once the window's native handle exists. At that point it calls the RemoveIcon and
		/// HideClose extensions on this window.
		/// </summary>
		protected override void OnSourceInitialized ( System.EventArgs e )
		{
			this.RemoveIcon ( );
			this.HideClose ( );
		}

		/// <summary>
		/// The first button is the affirmative one: OK for the OK and OKCancel layouts, Yes for
		/// YesNo and YesNoCancel.
		/// </summary>
		private void Button1_Click ( object sender , RoutedEventArgs e )
		{
			switch ( Model.Button )
			{
				case MessageBoxButton.OK:
					Result = MessageBoxResult.OK;
					break;
				case MessageBoxButton.OKCancel:
					Result = MessageBoxResult.OK;
					break;
				case MessageBoxButton.YesNoCancel:
					Result = MessageBoxResult.Yes;
					break;
				case MessageBoxButton.YesNo:
					Result = MessageBoxResult.Yes;
					break;
				default:
					Result = MessageBoxResult.None;
					break;
			}
			// Result can still be read once the window is closed. A layout with no match leaves
			// Result as None.
			Close();
		}

		/// <summary>
		/// The second button means Cancel in OKCancel and No in both Yes layouts. For example, an
		/// OKCancel dialog whose second button is clicked returns Cancel.
		/// </summary>
		private void Button2_Click ( object sender , RoutedEventArgs e )
		{
			switch ( Model.Button )
			{
				case MessageBoxButton.OKCancel:
					Result = MessageBoxResult.Cancel;
					break;
				case MessageBoxButton.YesNoCancel:
					Result = MessageBoxResult.No;
					break;
				case MessageBoxButton.YesNo:
					Result = MessageBoxResult.No;
					break;
				default:
					Result = MessageBoxResult.None;
					break;
			}
			Close();
		}

		/// <summary>
		/// Only the YesNoCancel layout has a meaning for a third button, which is Cancel.
		/// </summary>
		private void Button3_Click ( object sender , RoutedEventArgs e )
		{
			switch ( Model.Button )
			{
				case MessageBoxButton.YesNoCancel:
					Result = MessageBoxResult.Cancel;
					break;
				default:
					Result = MessageBoxResult.None;
					break;
			}
			Close();
		}

		#endregion
	}
}
