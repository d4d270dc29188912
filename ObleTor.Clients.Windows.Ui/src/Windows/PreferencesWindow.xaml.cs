using System.Windows;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// Interaction logic for PreferencesWindow.xaml
	/// </summary>
	public partial class PreferencesWindow : Window
	{
		public PreferencesWindow()
		{
			InitializeComponent();

			// Show the version label
			System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			this.versionLabel.Content = string.Format( "ObleTor Version {0}.{1}.{2}.{3}",
				version.Major, version.Minor, version.Build, version.Revision );
		}
	}
}
