/*
 * Hosts a web browser in a modal dialog for a sign-in flow. ShowDialog(url) navigates, clears
 * Result and blocks, while the Navigating handler inspects each outgoing address, copies an
 * oauth_token or code query value into Result and closes the window. The caller reads Result once
 * ShowDialog returns; an empty Result means nothing was captured.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Text.RegularExpressions;

namespace FTP.Controls {
	/// <summary>
	/// Interaktionslogik für BrowserWindow.xaml
	/// </summary>
	public partial class BrowserWindow : Window {
		public BrowserWindow() {
			InitializeComponent();
		}

		public string Result { get; set; }

		public void NavigateTo(string url) {
			Uri request = new Uri(url);
			webBrowser.Navigate(request);
		}

		public void ShowDialog(string url) {
			NavigateTo(url);
			// Cleared before the blocking call so that a value left from an earlier run cannot be
			// read as the answer to this one.
			Result = string.Empty;
			ShowDialog();
		}

		public void SetWidth(double width) {
			Width = width;
			webBrowser.Width = Width + 20;
		}

		public void SetHeight(double height) {
			Height = height;
			webBrowser.Height = Height;
		}

		private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e) {
			if (e.Uri.Host.Contains("dropbox")) {
				dynamic doc = webBrowser.Document;
				if (doc == null) { return; }
				
				if (doc.body != null) {
					doc.body.style.overflow = "hidden";
				}
			}
		}

		private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e) {
			if (e.Uri.Host.Contains("oauth-return.example") &&
				e.Uri.Query.Contains("oauth_token")) {

				// Drops the leading '?' and splits on '&', then on '='. For "?a=1&oauth_token=xyz"
				// this gives "xyz". Values are taken raw without URL decoding, and if the key
				// repeats, the last one wins.
				string[] querry = Regex.Split(e.Uri.Query.Remove(0, 1), "&");
				for (int i = 0; i < querry.Count(); i++) {
					string[] keyValue = Regex.Split(querry[i], "=");
					if (keyValue[0] == "oauth_token") {
						Result = keyValue[1];
					}
				}

				Close();
			}

			// Reaching this page closes the dialog and leaves Result empty.
			if ((e.Uri.Host + e.Uri.AbsolutePath).Contains("dropbox.com/home")) {
				Close();
			}

			if ((e.Uri.Host + e.Uri.AbsolutePath).Contains("oauth20_desktop")) {
				if (e.Uri.Query.Contains("code")) {
					string[] querry = Regex.Split(e.Uri.Query.Remove(0, 1), "&");
					for (int i = 0; i < querry.Count(); i++) {
						string[] keyValue = Regex.Split(querry[i], "=");
						if (keyValue[0] == "code") {
							Result = keyValue[1];
						}
					}

					Close();
				}

				// An error reply closes the dialog with Result still empty, so the caller sees the
				// same outcome as a cancel.
				if (e.Uri.Query.Contains("error")) {
					Close();
				}
			}
		}
	}
}
