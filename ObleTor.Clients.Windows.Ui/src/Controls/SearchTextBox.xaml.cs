/*
 * Code-behind for a search box bound to a NavigatorViewModel: the hourglass button or the Enter
 * key starts a search on the model, and the cross button clears the search text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Controls.Navigators;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for SearchTextBox.xaml
    /// </summary>
    public partial class SearchTextBox
    {

        public event EventHandler<RoutedEventArgs> SearchCancel;

        public SearchTextBox()
        {
            InitializeComponent();
        }


        private NavigatorViewModel ViewModel
        {
            get
            {
                return DataContext as NavigatorViewModel;
            }
        }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text to an empty string clears the query; no search is started here.
            ViewModel.SearchContext.SearchText = "";
        }

        private void HourglassButton_Click(object sender, RoutedEventArgs e)
        {
            // Focus returns to the text box even when there is no model.
            textBox.Focus();
            if(ViewModel != null)
            {
                ViewModel.Search();
            }
        }

private void TextBox_KeyUp(object sender, KeyEventArgs e)
{
	// Searching on KeyUp runs the search once the key is released.
	if (e.Key == Key.Enter | e.Key == Key.Return)
	{
                if (ViewModel != null)
                {
                    ViewModel.Search();
                }
	}
}
    }
}
