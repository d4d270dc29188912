/*
 * Code-behind for a search bar that acts on the NavigatorViewModel in its DataContext: one button
 * starts a search on that model, and the cross button only raises SearchCancel so that its
 * listener can leave the search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Controls.Navigators;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for SearchBar.xaml
    /// </summary>
    public partial class SearchBar
    {

        public event EventHandler<RoutedEventArgs> SearchCancel;

        public SearchBar()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Yields null when the DataContext is not a NavigatorViewModel, so callers check it before
        /// use.
        /// </summary>
        private NavigatorViewModel ViewModel
        {
            get
            {
                return DataContext as NavigatorViewModel;
            }
        }



        private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.Search();
        }
    }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            if (SearchCancel != null)
            {
                SearchCancel(this, new RoutedEventArgs ());
            }
        }
    }
}
