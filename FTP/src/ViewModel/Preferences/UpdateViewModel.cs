/*
 * Backs the update pane of the preferences by building one Updater from the configured feed URL
 * and the running assembly's location, then exposing its settings and a command that starts a
 * check. The command hands the updater an icon and starts the check. When the updater raises
 * CheckProcessFinished, the pane announces LastUpdateTime again so the shown date follows the
 * newest check.
 */
using FTP.Configuration;
using System.Windows.Media.Imaging;
using System;
using System.Reflection;
using System.Windows;

using SybeTra.AppUpdater;
using FTP.Resources.Local;
using SybeTra.Mvvm.Commands;
using FTP.Properties;
namespace FTP.ViewModel.Preferences
{
	public class UpdateViewModel : PaneViewModel
	{
		private RelayCommand _checkForUpdateCommand;

		private Updater _updater;

		public UpdateViewModel()
		{
			base.Name = Strings.options_updateTitle;
			base.Information = Strings.options_updateInfo;
			base.NormalIcon = "/Steed;component/Resources/Images/elt_preferences_update.png";
			base.SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_update_over.png";
			this._updater = new Updater(Settings.Default.UpdateFeedUrl, Assembly.GetExecutingAssembly().Location, ConfigurationType.Custom);
			this._updater.X64Installer = Environment.Is64BitOperatingSystem;
			this._updater.Configuration = new SteedConfiguration(Assembly.GetExecutingAssembly().Location);
			// Without this handler the last-check text would keep showing the value read before
			// the check ran.
			this._updater.CheckProcessFinished += this.Updater_CheckProcessFinished;
		}

		public string LastUpdateTime
		{
			get
			{
				// DateTime.MinValue marks a configuration that has never recorded a check, so the
				// never-checked text is shown instead of a date.
				bool flag = this._updater.Configuration.LastCheckTime == DateTime.MinValue;
				string result;
				if (flag)
				{
					result = string.Format(Strings.options_lastCheckForUpdate, Strings.options_neverCheckedForUpdate);
				}
				else
				{
					result = string.Format(Strings.options_lastCheckForUpdate, this._updater.Configuration.LastCheckTime.ToLocalTime().ToString());
				}
				return result;
			}
		}

		public bool EnableCheckForUpdate
		{
			get
			{
				return this._updater.Configuration.CheckForUpdate;
			}
			set
			{
				// The change goes through SetCheckForUpdate on the configuration, and the getter
				// reads CheckForUpdate back, so the UI shows whatever that call stored.
				this._updater.Configuration.SetCheckForUpdate(value);
				base.OnPropertyChanged("EnableCheckForUpdate");
			}
		}

		public bool SendAnonymousData
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public RelayCommand CheckForUpdateCommand
		{
			get
			{
				bool flag = this._checkForUpdateCommand == null;
				if (flag)
				{
					this._checkForUpdateCommand = new RelayCommand(delegate()
					{
						this.CheckForUpdate();
					}, () => true);
				}
				return this._checkForUpdateCommand;
			}
		}

		private void Updater_CheckProcessFinished(object sender)
		{
			base.OnPropertyChanged("LastUpdateTime");
		}

		private void CheckForUpdate()
		{
			IconBitmapDecoder iconBitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/steed.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
			// Frames[1] is the second image in the icon file, so the icon must hold at least two
			// frames or this line throws before the check starts.
			this._updater.AppIcon = iconBitmapDecoder.Frames[1];
			this._updater.CheckForUpdate();
		}
	}
}
