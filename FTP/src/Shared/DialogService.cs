using FTP.Resources.Local;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Windows.Interop;

namespace FTP.Shared
{
	/// <summary>
	/// DialogService is a wrapper around several system's common dialog and the windows api code pack
	/// dialog, so we can have a fallback on regular MessageBox, OpenFileDialog or whatever else if we're
	/// running this on a version of windows that's older than Vista.
	/// </summary>
	public class DialogService
	{
		/// <summary>
		/// Shows a taskdialog with an instruction and calls a callback once the user
		/// closes the dialog, passing the result of the dialog.
		/// </summary>
		/// <param name="instructionText">Text to display inside the dialog.</param>
		/// <param name="onClosedCallback">Action to call when the dialog gets closed.</param>
		public void ShowTaskDialog( string instructionText, Action<TaskDialogResult> onClosedCallback )
		{
			ShowTaskDialog( instructionText, null, null, TaskDialogStandardButtons.Ok,
				TaskDialogStandardIcon.None, onClosedCallback, null );
		}

		/// <summary>
		/// Shows a taskdialog with an instruction, a title and calls a callback once the user
		/// closes the dialog, passing the result of the dialog.
		/// </summary>
		/// <param name="instructionText">Text to display inside the dialog.</param>
		/// <param name="caption">Title of the dialog.</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		public void ShowTaskDialog( string instructionText, string caption, Action<TaskDialogResult> onClosedCallback )
		{
			ShowTaskDialog( instructionText, caption, null, TaskDialogStandardButtons.Ok,
				TaskDialogStandardIcon.None, onClosedCallback, null );
		}

		/// <summary>
		/// Shows a taskdialog with an instruction, a title, a text and calls a callback once the user
		/// closes the dialog, passing the result of the dialog.
		/// </summary>
		/// <param name="instructionText">Text to display inside the dialog.</param>
		/// <param name="caption">Title of the dialog.</param>
		/// <param name="text">Text of the dialog (smaller than the instruction text).</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		public void ShowTaskDialog( string instructionText, string caption, string text, Action<TaskDialogResult> onClosedCallback )
		{
			ShowTaskDialog( instructionText, caption, text, TaskDialogStandardButtons.Ok,
				TaskDialogStandardIcon.None, onClosedCallback, null );
		}

		/// <summary>
		/// Shows a taskdialog with an instruction, a title, a text and calls a callback once the user
		/// closes the dialog, passing the result of the dialog.
		/// </summary>
		/// <param name="instructionText">Text to display inside the dialog.</param>
		/// <param name="caption">Title of the dialog.</param>
		/// <param name="text">Text of the dialog (smaller than the instruction text).</param>
		/// <param name="buttons">Standard buttons to display in the dialog.</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		public void ShowTaskDialog( string instructionText, string caption, string text, TaskDialogStandardButtons buttons, Action<TaskDialogResult> onClosedCallback )
		{
			ShowTaskDialog( instructionText, caption, text, buttons,
				TaskDialogStandardIcon.None, onClosedCallback, null );
		}

		/// <summary>
		/// Mimics the functionality of the TaskDialog with a system's MessageBox. This is to be used if one or more markup attributes of the dialog isn't supported.
		/// </summary>
		/// <param name="instructionText">Text to display inside the messagebox.</param>
		/// <param name="caption">Title of the messagebox.</param>
		/// <param name="text">Text of the messagebox (smaller than the instruction text).</param>
		/// <param name="buttons">Standard buttons to display in the messagebox.</param>
		/// <param name="icon">Standard Icon to display in the messagebox.</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		/// <param name="owner">View owner of the dialog.</param>
		private void MessageBoxFallback( string instructionText, string caption, string text, TaskDialogStandardButtons buttons, TaskDialogStandardIcon icon, Action<TaskDialogResult> onClosedCallback, Window owner = null )
		{
			// Any combination not matched below, such as Ok alone or Close alone, keeps a plain OK
			// button.
			MessageBoxButton messageBoxButton = MessageBoxButton.OK;
			//YES and NO and Cancel
			if ( ( buttons & TaskDialogStandardButtons.Yes ) == TaskDialogStandardButtons.Yes & ( buttons & TaskDialogStandardButtons.No ) == TaskDialogStandardButtons.No && ( buttons & TaskDialogStandardButtons.Cancel ) == TaskDialogStandardButtons.Cancel )
				messageBoxButton = MessageBoxButton.YesNoCancel;
			//YES and NO
			else if ( ( buttons & TaskDialogStandardButtons.Yes ) == TaskDialogStandardButtons.Yes & ( buttons & TaskDialogStandardButtons.No ) == TaskDialogStandardButtons.No )
				messageBoxButton = MessageBoxButton.YesNo;
			//OK and Cancel
			else if ( ( buttons & TaskDialogStandardButtons.Ok ) == TaskDialogStandardButtons.Ok & ( buttons & TaskDialogStandardButtons.Cancel ) == TaskDialogStandardButtons.Cancel )
				messageBoxButton = MessageBoxButton.OKCancel;
			//OK and Close
			else if ( ( buttons & TaskDialogStandardButtons.Ok ) == TaskDialogStandardButtons.Ok & ( buttons & TaskDialogStandardButtons.Close ) == TaskDialogStandardButtons.Close )
				messageBoxButton = MessageBoxButton.OK;
			MessageBoxImage iconTemp = MessageBoxImage.None;
			//Info
			if ( icon == TaskDialogStandardIcon.Information )
				iconTemp = MessageBoxImage.Information;
			//Error
			else if ( icon == TaskDialogStandardIcon.Error )
				iconTemp = MessageBoxImage.Error;
			//Warning
			else if ( icon == TaskDialogStandardIcon.Warning )
				iconTemp = MessageBoxImage.Warning;
			else if ( icon == TaskDialogStandardIcon.None )
				iconTemp = MessageBoxImage.None;
			// Results with no mapping below stay Cancel, so the callback always receives a value.
			TaskDialogResult result = TaskDialogResult.Cancel;

			Window owningWindow = null;
			if ( owner == null )
			{
				// With no owner and no main window yet, this is null and MessageBox shows unowned.
				owningWindow = App.Current.MainWindow;
			}
			else
			{
				owningWindow = owner;
			}
			// MessageBox has no separate instruction line, so both texts are joined on two lines;
			// a null text leaves just a trailing newline.
			MessageBoxResult temp = owningWindow != null
				? MessageBox.Show( owningWindow, instructionText + Environment.NewLine + text, caption, messageBoxButton, icon: iconTemp )
				: MessageBox.Show( instructionText + Environment.NewLine + text, caption, messageBoxButton, icon: iconTemp );
			if ( temp == MessageBoxResult.Cancel )
			{
				result = TaskDialogResult.Cancel;
			}
			else if ( temp == MessageBoxResult.No )
			{
				result = TaskDialogResult.No;
			}
			else if ( temp == MessageBoxResult.OK )
			{
				result = TaskDialogResult.Ok;
			}
			else if ( temp == MessageBoxResult.Yes )
			{
				result = TaskDialogResult.Yes;
			}
			else if ( temp == MessageBoxResult.None )
			{
				result = TaskDialogResult.None;
			}
			if ( onClosedCallback != null )
				onClosedCallback( result );
		}

		/// <summary>
		/// Shows a taskdialog with an instruction, a title, a text and an icon then calls a callback once the user
		/// closes the dialog, passing the result of the dialog.
		/// </summary>
		/// <param name="instructionText">Text to display inside the dialog.</param>
		/// <param name="caption">Title of the dialog.</param>
		/// <param name="text">Text of the dialog (smaller than the instruction text).</param>
		/// <param name="buttons">Standard buttons to display in the dialog.</param>
		/// <param name="icon">Standard Icon to display in the dialog.</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		/// <param name="owner">View owner of the dialog.</param>
		public void ShowTaskDialog( string instructionText, string caption, string text, TaskDialogStandardButtons buttons, TaskDialogStandardIcon icon, Action<TaskDialogResult> onClosedCallback, Window owner = null )
		{
			// On systems without task dialog support the MessageBox path runs instead, and the
			// method returns so no TaskDialog is created.
			if ( !TaskDialog.IsPlatformSupported )
			{
				MessageBoxFallback( instructionText, caption, text, buttons, icon, onClosedCallback, owner );
				return;
			}

			var dialog = new TaskDialog()
			{
				Caption = caption,
				Text = text,
				InstructionText = instructionText,
				StartupLocation = TaskDialogStartupLocation.CenterOwner
			};

			if ( owner != null )
			{
				// The handle is zero until the owner window has been shown, in which case the
				// dialog gets no owner to centre on.
				IntPtr handle = new WindowInteropHelper( owner ).Handle;
				dialog.OwnerWindowHandle = handle;
			}
			else if ( App.Current.MainWindow != null )
			{
				IntPtr handle = new WindowInteropHelper( App.Current.MainWindow ).Handle;
				dialog.OwnerWindowHandle = handle;
			}

			dialog.StandardButtons = buttons;
			dialog.Icon = icon;
			// Show blocks until the dialog closes, so the callback runs synchronously before this
			// method returns.
			TaskDialogResult dialogResult;
			try
			{
				dialogResult = dialog.Show();
			}
			finally
			{
				dialog.Dispose();
			}
			if ( onClosedCallback != null )
				onClosedCallback( dialogResult );
		}

		/// <summary>
		/// Shows an error dialog with a message.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="onClosedCallback">
		/// Action to call once the dialog gets closed, with the result of the dialog.
		/// </param>
		public void ShowErrorMessage( string message, Action<TaskDialogResult> onClosedCallback )
		{
			// Passes a null owner, so the main window owns the error dialog.
			ShowTaskDialog( message, "Steed", null,
				TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error, onClosedCallback, null );
		}

		/// <summary>
		/// Shows a folder browser starting from the system's default directory.
		/// </summary>
		/// <param name="onClosedCallBack">
		/// Action to call once the dialog gets closed, with the result of the dialog
		/// and the directory that was selected.
		/// </param>
		public void ShowFolderBrowser( Action<CommonFileDialogResult, string> onClosedCallBack )
		{
			ShowFolderBrowser( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), onClosedCallBack );
		}

		/// <summary>
		/// Shows a folder browser starting from a given directory.
		/// </summary>
		/// <param name="initialDirectory">The directory to use as base.</param>
		/// <param name="onClosedCallBack">
		/// Action to call once the dialog gets closed, with the result of the dialog
		/// and the directory that was selected.
		/// </param>
		public void ShowFolderBrowser( string initialDirectory, Action<CommonFileDialogResult, string> onClosedCallBack )
		{
			// The Forms fallback ignores initialDirectory and reports only Ok or Cancel, with an
			// empty path on cancel.
			if ( !CommonFileDialog.IsPlatformSupported )
			{
				System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
				if ( folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					onClosedCallBack( CommonFileDialogResult.Ok, folderBrowser.SelectedPath );
					return;
				}
				onClosedCallBack( CommonFileDialogResult.Cancel, string.Empty );
				return;
			}

			CommonOpenFileDialog folderBrowser2 = new CommonOpenFileDialog()
			{
				IsFolderPicker = true
			};
			folderBrowser2.InitialDirectory = initialDirectory;
			CommonFileDialogResult temp;
			string savingPath = string.Empty;
			try
			{
				temp = folderBrowser2.ShowDialog();
				// Any result other than Cancel reads FileName, so the callback gets a path whenever
				// the picker was not cancelled.
				if ( temp != CommonFileDialogResult.Cancel )
				{
					savingPath = folderBrowser2.FileName;
				}
			}
			finally
			{
				folderBrowser2.Dispose();
			}
			onClosedCallBack( temp, savingPath );
		}

		/// <summary>
		/// Shows an open file dialog.
		/// </summary>
		/// <param name="onClosedCallBack">Action to call once the dialog gets closed, with the result of the dialog and the file selected.</param>
		public void ShowOpenFile( Action<CommonFileDialogResult, string> onClosedCallBack )
		{
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Multiselect = false;
			dlg.Filter = "All files (*.*)|*.*";
			// The callback fires only when a file is accepted; cancelling never calls it, unlike
			// the folder browser.
			dlg.FileOk += ( object e, System.ComponentModel.CancelEventArgs c ) =>
			{
				onClosedCallBack( CommonFileDialogResult.Ok, dlg.FileName );
			};
			dlg.ShowDialog();
		}
	}
}
