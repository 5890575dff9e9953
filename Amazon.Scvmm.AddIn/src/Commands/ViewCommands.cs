namespace Amazon.Scvmm.AddIn.Commands
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;

    using Amazon.EC2;
    using Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls;
    using Amazon.Scvmm.AddIn.Properties;
    using Amazon.Scvmm.Tools.Utilities.Logging;
    using Amazon.Scvmm.ViewModel.Commands;
    using Amazon.Scvmm.ViewModel.Objects;

    using GalaSoft.MvvmLight.CommandWpf;

    using Microsoft.Practices.ServiceLocation;

    /// <summary>Container for view commands.</summary>
    public static class ViewCommands
    {
        /// <summary>Command to view an instance's password.</summary>
        private static readonly Lazy<NamedRelayCommand<IEnumerable<InstanceViewModel>>> _windowsInstancePasswordCommand =
            new Lazy<NamedRelayCommand<IEnumerable<InstanceViewModel>>>(
                () =>
                    {
                        // Lazy defers building the command until first access, so every binding
                        // shares one instance and the display name is read only then.
                        return new NamedRelayCommand<IEnumerable<InstanceViewModel>>(
                            Resources.ViewCommand_WindowsInstancePasswordCommand_DisplayName,
                            OnExecuteWindowsInstancePasswordCommand, 
                            OnCanExecuteWindowsInstancePasswordCommand);
                    });

        /// <summary>Gets WindowsInstancePasswordCommand.</summary>
        public static NamedRelayCommand<IEnumerable<InstanceViewModel>> WindowsInstancePasswordCommand
        {
            get
            {
                return _windowsInstancePasswordCommand.Value;
            }
        }

        /// <summary>Called when [execute windows instance password command].</summary>
        /// <param name="selectedInstanceViewModels">The selected instance view models.</param>
        private static void OnExecuteWindowsInstancePasswordCommand(
            IEnumerable<InstanceViewModel> selectedInstanceViewModels)
        {
            // This repeats the single-selection rule from CanExecute, so with zero or several
            // instances selected nothing opens.
            if (selectedInstanceViewModels.Count() == 1)
            {
                var instanceWindow = new InstancePasswordWindow(selectedInstanceViewModels.First())
                                         {
                                             WindowStartupLocation = WindowStartupLocation.CenterScreen
                                         };
                // ShowDialog blocks here until the password window is closed.
                instanceWindow.ShowDialog();
            }
        }

        /// <summary>Called when [can execute windows instance password command].</summary>
        /// <param name="selectedInstanceViewModels">The selected instance view models.</param>
        /// <returns>If can execute.</returns>
        private static bool OnCanExecuteWindowsInstancePasswordCommand(
            IEnumerable<InstanceViewModel> selectedInstanceViewModels)
        {
            var enabled = false;

            // The command is enabled only for a non-null selection of exactly one instance whose
            // platform equals the Windows value. Count() walks the whole sequence.
            if (selectedInstanceViewModels != null && selectedInstanceViewModels.Count() == 1
                && selectedInstanceViewModels.First().Platform == PlatformValues.Windows.Value)
            {
                enabled = true;
            }

            return enabled;
        }

        /// <summary>Command to launch the AWS Management Console in a browser.</summary>
        private static readonly Lazy<NamedRelayCommand> _awsConsoleCommand = 
            new Lazy<NamedRelayCommand>(
                () =>
                    {
                        return new NamedRelayCommand(
                            Resources.ViewCommand_AwsConsoleCommand_DisplayName,
                            OnExecuteAwsConsoleCommand);
                    });

        /// <summary>Gets the command to launch the AWS Management Console in a browser.</summary>
        public static NamedRelayCommand AwsConsoleCommand
        {
            get
            {
                return _awsConsoleCommand.Value;
            }
        }
        
        /// <summary>Called when [execute aws console command].</summary>
        private static void OnExecuteAwsConsoleCommand()
        {
            // Opens in the default browser through the shell, with the same error handling as the
            // update page.
            NavigateToUrl("https://console.aws.amazon.com/");
        }

        /// <summary>Command to navigate to update page.</summary>
        private static readonly Lazy<RelayCommand<Uri>> _navigateToUpdatePage =
            new Lazy<RelayCommand<Uri>>(
                () =>
                    {
                        return new RelayCommand<Uri>(
                            OnExecuteNavigateToUpdatePageCommand);
                    });

        /// <summary>Gets the command to navigate to an update page.</summary>
        public static RelayCommand<Uri> NavigateToUpdatePageCommand
        {
            get
            {
                return _navigateToUpdatePage.Value;
            }
        }

        /// <summary>Called when [execute navigate to update page command].</summary>
        /// <param name="updateUrl">The page to navigate to.</param>
        private static void OnExecuteNavigateToUpdatePageCommand(Uri updateUrl)
        {
            // Process.Start takes a string, so the Uri is converted to its text form first.
            NavigateToUrl(Convert.ToString(updateUrl));
        }

        /// <summary>Navigates to URL.</summary>
        /// <param name="url">The URL.</param>
        private static void NavigateToUrl(string url)
        {
            try
            {
                // On .NET Framework, Process.Start(string) uses shell execution, which is what
                // lets a URL open in the default browser.
                Process.Start(url);
            }
            catch (Win32Exception ex)
            {
                // Only these three exception types become a logged error and a message box. Any
                // other exception reaches the command's caller.
                HandleException(ex, Resources.ViewCommand_UnableToLaunchBrowser_Error);
            }
            catch (ObjectDisposedException ex)
            {
                HandleException(ex, Resources.ViewCommand_UnableToLaunchBrowser_Error);
            }
            catch (FileNotFoundException ex)
            {
                HandleException(ex, Resources.ViewCommand_UnableToLaunchBrowser_Error);
            }
        }

        /// <summary>Logs the exception and shows message box.</summary>
        /// <param name="e">The exception.</param>
        /// <param name="message">The error message.</param>
        private static void HandleException(Exception e, string message)
        {
            // The logger is resolved at failure time, so the service locator must already have
            // been initialized.
            var logger = ServiceLocator.Current.GetInstance<ILogger>();
            logger.Fatal(message, e);
            // This is a Windows Forms message box with no owner window.
            System.Windows.Forms.MessageBox.Show(message);
        }
    }
}
