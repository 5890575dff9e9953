/*
 * Puts instance actions (reboot, start, stop, terminate) behind a yes/no prompt unless the user
 * has turned that prompt off for the action. ConfirmInstanceAction either runs the action command
 * at once, or wraps it in an ActionConfirmationViewModel with the OnYes and OnNo callbacks and
 * publishes it on the RootEc2ViewModel that the service locator returns. OnYes saves any "do not
 * ask again" choice, runs the command and clears the published prompt. OnNo only clears it. The
 * currentAction field holds the one pending prompt, and a new request replaces it.
 */
using System;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Ec2;
using Amazon.Scvmm.ViewModel.Properties;
using Microsoft.Practices.ServiceLocation;

namespace Amazon.Scvmm.ViewModel.Objects
{
    public class ConfirmationManager
    {
        private NamedRelayCommand yesCommand;
        private NamedRelayCommand noCommand;

        /// <summary>
        /// The pending prompt that OnYes and OnNo act on. It is null when no prompt is showing.
        /// </summary>
        private ActionConfirmationViewModel currentAction;

        public ConfirmationManager(ILogger logger, AddInSettingsViewModel addinSettings)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            if(addinSettings==null)
                throw new ArgumentNullException("addinSettings");

            Logger = logger;
            Settings = addinSettings;

            this.yesCommand = new NamedRelayCommand(Resources.ActionConfirmationPrompt_Yes,  OnYes);
            this.noCommand  = new NamedRelayCommand(Resources.ActionConfirmationPrompt_No,  OnNo);
        }
        
        protected ILogger Logger { get; private set; }

        protected AddInSettingsViewModel Settings { get; private set; }

        /// <summary>
        /// The action command is executed with a null parameter, either here when the prompt is
        /// suppressed or later from OnYes. An action outside the four mapped ones makes the setting
        /// lookup throw ArgumentException before anything runs.
        /// </summary>
        public void ConfirmInstanceAction(InstancesAction action, System.Collections.Generic.IEnumerable<InstanceViewModel> instances,
            System.Windows.Input.ICommand actionCommand)
        {
            if (UserHasSuppressedConfirmationPromptForAction(action))
            {
                actionCommand.Execute(null);
                return;
            }

            this.currentAction = new ActionConfirmationViewModel(action, instances, OnYes, OnNo, actionCommand);
            SetActionConfirmation();
        }

        /// <summary>
        /// Maps each supported action to the boolean setting key that records its suppression.
        /// UserHasSuppressedConfirmationPromptForAction reads this key and
        /// SuppressFutureConfirmationPrompts writes it, so both use the same name.
        /// </summary>
        private string GetActionSuppressionSettingName(InstancesAction action)
        {
            string settingName = string.Empty;
            switch (action)
            {
                case InstancesAction.Reboot:
                    settingName = "NeverConfirmReboot";
                    break;

                case InstancesAction.Start:
                    settingName = "NeverConfirmStart";
                    break;

                case InstancesAction.Stop:
                    settingName = "NeverConfirmStop";
                    break;

                case InstancesAction.Terminate:
                    settingName = "NeverConfirmTermination";
                    break;

                default:
                    throw new ArgumentException("Unsupported action", "action");
            }

            return settingName;
        }

        private bool UserHasSuppressedConfirmationPromptForAction(InstancesAction action)
        {
            var settingName = GetActionSuppressionSettingName(action);
            return this.Settings.GetBoolean(settingName);
        }

        private void SuppressFutureConfirmationPrompts(InstancesAction action)
        {
            var settingName = GetActionSuppressionSettingName(action);
            this.Settings.SetValue(settingName, true);
            // Runs the settings' save command right after the value changes, so no separate save
            // step is needed.
            this.Settings.SaveSettings.Execute(null);
        }

        private void SetActionConfirmation()
        {
            var ec2 = ServiceLocator.Current.GetInstance<RootEc2ViewModel>();
            // Whatever currentAction holds is published. After OnYes or OnNo have set it to null,
            // this call removes the prompt.
            ec2.ActionConfirmation = this.currentAction;
        }

        private void OnNo()
        {
            this.currentAction = null;
            SetActionConfirmation();
        }

        private void OnYes()
        {
            // The command is read into a local first because currentAction is set to null before
            // the command executes.
            var command = this.currentAction.ActionCommand;

            if (this.currentAction.DoNotAskAgain)
            {
                SuppressFutureConfirmationPrompts(this.currentAction.Action);
            }
            this.currentAction = null;

            command.Execute(null);

            SetActionConfirmation();
        }
    }
}
