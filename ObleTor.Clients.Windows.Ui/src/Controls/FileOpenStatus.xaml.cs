/*
 * Keeps a reference to the DocumentLauncher set as its DataContext. A DataContext of any other
 * type, or null, leaves the earlier reference in place.
 */
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.Services;

namespace ObleTor.Clients.Windows.Ui.Controls
{
	/// <summary>
	/// Interaction logic for FileOpenStatus.xaml
	/// </summary>
	public partial class FileOpenStatus : UserControl
	{
		private DocumentLauncher docLauncher = null;

		public FileOpenStatus()
		{
			InitializeComponent();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var viewModel = e.NewValue as DocumentLauncher;
			if (viewModel != null)
			{
				docLauncher = viewModel;
			}
		}
	}
}
