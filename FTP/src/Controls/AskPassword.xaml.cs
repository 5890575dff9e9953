using System.Windows;

namespace FTP.Controls {
	/// <summary>
	/// Interaktionslogik für AskPassword.xaml
	/// </summary>
	public partial class AskPassword : DpiAwareWindow {
        
		public AskPassword() {
			// This constructor only loads the markup and adds no behaviour.
			InitializeComponent();
		}
	}
}
