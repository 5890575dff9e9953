/*
 * Exposes four static commands (start, stop, reboot and terminate) that take a
 * RegionalInstanceViewModel and send the request through a confirmation step instead of running
 * the instance command directly. Each command's can-execute check defers to the matching command
 * on the view model, so a confirmation command is enabled exactly when its underlying command
 * would be. Executing resolves a ConfirmationManager from the service locator and picks the
 * underlying ICommand for the action. It then hands that command, with the view model's selected
 * instances, to ConfirmInstanceAction. Because the commands live in static fields, every binding
 * shares one command instance per action.
 */
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Objects;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Input;
using Amazon.Scvmm.ViewModel.Properties;
using Amazon.Scvmm.ViewModel.Regions;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Practices.ServiceLocation;

namespace Amazon.Scvmm.ViewModel.Commands
{
   /// <summary>
   /// These commands display a confirmation window when performing an Instance action. If the command window
   /// has the 'Do Not Ask Me Again' option selected and is closed by confirming the action then the associated
   /// Instances commands are invoked.
   /// </summary>
   public static class InstanceConfirmationCommands
   {
      public static NamedRelayCommand<RegionalInstanceViewModel> StartInstances
      {
         get { return startInstances; }
      }

      public static NamedRelayCommand<RegionalInstanceViewModel> StopInstances
      {
         get { return stopInstances; }
      }

      public static NamedRelayCommand<RegionalInstanceViewModel> RebootInstances
      {
         get { return rebootInstances; }
      }

      public static NamedRelayCommand<RegionalInstanceViewModel> TerminateInstances
      {
         get { return terminateInstances; }
      }

      /// <summary>
      /// Private command for Starting instances.
      /// </summary>
      private static NamedRelayCommand<RegionalInstanceViewModel> startInstances =
         new NamedRelayCommand<RegionalInstanceViewModel>(Resources.RegionalInstanceViewModel_StartSelectedInstancesCommand,
                                                          OnExecuteStartInstances, OnCanExecuteStartInstances);

      /// <summary>
      /// Private command for Stopping instances.
      /// </summary>
      private static NamedRelayCommand<RegionalInstanceViewModel> stopInstances =
         new NamedRelayCommand<RegionalInstanceViewModel>(Resources.RegionalInstanceViewModel_StopSelectedInstancesCommand,
                                                          OnExecuteStopInstances, OnCanExecuteStopInstances);

      /// <summary>
      /// Private command for Rebooting instances.
      /// </summary>
      private static NamedRelayCommand<RegionalInstanceViewModel>
         rebootInstances = new NamedRelayCommand<RegionalInstanceViewModel>(Resources.RegionalInstanceViewModel_RebootSelectedInstancesCommand,
                                                                            OnExecuteRebootInstances, OnCanExecuteRebootInstances);

      /// <summary>
      /// Private command for Terminating instances.
      /// </summary>
      private static NamedRelayCommand<RegionalInstanceViewModel> terminateInstances =
         new NamedRelayCommand<RegionalInstanceViewModel>(Resources.RegionalInstanceViewModel_TerminateSelectedInstancesCommand,
                                                          OnExecuteTerminateInstances, OnCanExecuteTerminateInstances);

      #region Start

      /// <summary>
      /// A null parameter, such as a binding that has not resolved yet, disables the command.
      /// Otherwise enablement follows the view model's own start command, which is asked with a new
      /// placeholder object as its parameter.
      /// </summary>
      private static bool OnCanExecuteStartInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         if (regionalInstanceViewModel == null)
         {
            return false;
         }

         return regionalInstanceViewModel.StartSelectedInstancesCommand.CanExecute(new object());
      }

      /// <summary>
      /// Needs a non-null view model, because ExecuteActionForInstances dereferences it without
      /// checking.
      /// </summary>
      private static void OnExecuteStartInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         ExecuteActionForInstances(regionalInstanceViewModel, InstancesAction.Start);
      }

      #endregion

      #region Stop

      /// <summary>
      /// Uses the same pattern as start: null disables the command, and otherwise it follows
      /// StopSelectedInstancesCommand.
      /// </summary>
      private static bool OnCanExecuteStopInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         if (regionalInstanceViewModel == null)
         {
            return false;
         }

         return regionalInstanceViewModel.StopSelectedInstancesCommand.CanExecute(new object());
      }

      private static void OnExecuteStopInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         ExecuteActionForInstances(regionalInstanceViewModel, InstancesAction.Stop);
      }

      #endregion

      #region Reboot

      /// <summary>
      /// Uses the same pattern for reboot, following RebootSelectedInstancesCommand.
      /// </summary>
      private static bool OnCanExecuteRebootInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         if (regionalInstanceViewModel == null)
         {
            return false;
         }

         return regionalInstanceViewModel.RebootSelectedInstancesCommand.CanExecute(new object());
      }

      private static void OnExecuteRebootInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         ExecuteActionForInstances(regionalInstanceViewModel, InstancesAction.Reboot);
      }

      #endregion

      #region Terminate

      /// <summary>
      /// Uses the same pattern for terminate, following TerminateSelectedInstancesCommand.
      /// </summary>
      private static bool OnCanExecuteTerminateInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         if (regionalInstanceViewModel == null)
         {
            return false;
         }

         return regionalInstanceViewModel.TerminateSelectedInstancesCommand.CanExecute(new object());
      }

      private static void OnExecuteTerminateInstances(RegionalInstanceViewModel regionalInstanceViewModel)
      {
         ExecuteActionForInstances(regionalInstanceViewModel, InstancesAction.Terminate);
      }

      #endregion

      /// <summary>
      /// Maps the action to the view model's matching command and passes that command along instead
      /// of executing it here. For example, InstancesAction.Stop selects
      /// StopSelectedInstancesCommand. Any enum value outside the four cases throws
      /// ArgumentException before the confirmation manager is called.
      /// </summary>
      private static void ExecuteActionForInstances(RegionalInstanceViewModel regionalInstanceViewModel, InstancesAction action)
      {
         // Resolved from the global service locator on every call, so the container's registration
         // decides whether the same manager is reused.
         var confirmationManager = ServiceLocator.Current.GetInstance<ConfirmationManager>();
         ICommand commandAction = null;

         switch (action)
         {
            case InstancesAction.Reboot:
               commandAction = regionalInstanceViewModel.RebootSelectedInstancesCommand; 
               break;
            case InstancesAction.Start:
               commandAction = regionalInstanceViewModel.StartSelectedInstancesCommand;
               break;
            case InstancesAction.Stop:
               commandAction = regionalInstanceViewModel.StopSelectedInstancesCommand;
               break;
            case InstancesAction.Terminate:
               commandAction = regionalInstanceViewModel.TerminateSelectedInstancesCommand;
               break;
            default:
               throw new ArgumentException("Unsuppored action", "action");
         }

         // SelectedInstances is read at execution time, so the confirmation covers whatever is
         // selected at the moment the command fires.
         confirmationManager.ConfirmInstanceAction(action, regionalInstanceViewModel.SelectedInstances, commandAction);
      }
   }
}
