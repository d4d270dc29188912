using System.Windows;
using System.Windows.Media;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
	/// <summary>
	/// What a MessageBoxExView shows: text, caption, icon and up to three buttons, whose texts
	/// follow the MessageBoxButton unless set.
	/// </summary>
	public class MessageBoxExViewModel
	{
		public MessageBoxExViewModel(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			Text = text;
			Caption = caption;
			Button = button;
			Image = image;
			DefaultResult = defaultResult;
			Options = options;
			switch (button)
			{
				case MessageBoxButton.OK:
					Button1Text = "OK";
					break;
				case MessageBoxButton.OKCancel:
					Button1Text = "OK";
					Button2Text = "Cancel";
					break;
				case MessageBoxButton.YesNo:
					Button1Text = "Yes";
					Button2Text = "No";
					break;
				case MessageBoxButton.YesNoCancel:
					Button1Text = "Yes";
					Button2Text = "No";
					Button3Text = "Cancel";
					break;
			}
		}

		public string Text { get; private set; }
		public string Caption { get; private set; }
		public MessageBoxButton Button { get; private set; }
		public MessageBoxImage Image { get; private set; }
		public MessageBoxResult DefaultResult { get; private set; }
		public MessageBoxOptions Options { get; private set; }
		public ImageSource IconImageSource { get; set; }
		public string Button1Text { get; set; }
		public string Button2Text { get; set; }
		public string Button3Text { get; set; }

		public Visibility Button2Visibility { get { return Button2Text == null ? Visibility.Collapsed : Visibility.Visible; } }
		public Visibility Button3Visibility { get { return Button3Text == null ? Visibility.Collapsed : Visibility.Visible; } }
		public Visibility IconVisibility { get { return IconImageSource == null ? Visibility.Collapsed : Visibility.Visible; } }

		/// <summary>
		/// Button1 gives OK or Yes, so it is the default unless No or Cancel is.
		/// </summary>
		public bool IsButton1Default { get { return DefaultResult == MessageBoxResult.OK || DefaultResult == MessageBoxResult.Yes || DefaultResult == MessageBoxResult.None; } }
		public bool IsButton2Default { get { return !IsButton1Default && !IsButton3Default; } }
		public bool IsButton3Default { get { return Button == MessageBoxButton.YesNoCancel && DefaultResult == MessageBoxResult.Cancel; } }
	}
}
