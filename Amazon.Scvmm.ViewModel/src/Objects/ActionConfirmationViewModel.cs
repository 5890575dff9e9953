/*
 * Holds what a confirmation dialog needs for one instance action: the action, a copy of the
 * affected instances, yes and no callbacks, the command that performs the action, and a
 * do-not-ask-again flag. The constructor validates every input and requires at least one instance.
 * It then fills the caption and message from resources chosen by the action. The message names the
 * single instance, or gives the count when there are several. Nothing here invokes the callbacks
 * or the command; they are only exposed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.Scvmm.ViewModel.Properties;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Amazon.Scvmm.ViewModel.Objects
{
   public class ActionConfirmationViewModel : ViewModelBase
   {
      private string caption;
      private string message;
      private ObservableCollection<InstanceViewModel> actionInstances;
      private bool doNotAskAgain;
      private Action yesAction;
      private Action noAction;
      private ICommand actionCommand;
      private InstancesAction action;

      /// <summary>
      /// The action enum is not validated. Values outside the four known ones fall through to the
      /// default caption and message.
      /// </summary>
      public ActionConfirmationViewModel(InstancesAction action, IEnumerable<InstanceViewModel> instances,
                                         Action yesAction, Action noAction, ICommand actionCommand)
      {
         if (instances == null)
         {
            throw new ArgumentNullException("instances");
         }

         // The sequence is enumerated here and again when it is copied, so it must be
         // re-enumerable.
         if (!instances.Any())
         {
            throw new ArgumentException("The instances parameter must contain at least one instance", "instances");
         }

         if (yesAction == null)
         {
            throw new ArgumentNullException("yesAction");
         }

         if (noAction == null)
         {
            throw new ArgumentNullException("noAction");
         }

         if (actionCommand == null)
         {
            throw new ArgumentNullException("actionCommand");
         }

         this.action = action;
         // Copying into a new collection means later changes to the caller's sequence do not alter
         // the dialog.
         this.actionInstances = new ObservableCollection<InstanceViewModel>(instances);
         this.yesAction = yesAction;
         this.noAction = noAction;
         this.actionCommand = actionCommand;

         // Must follow the copy, because the message reads ActionInstances to choose between the
         // singular and plural forms.
         SetActionCaption(action);
         SetActionMessage(action);
      }

      public Action YesAction
      {
         get { return yesAction; }
      }

      public Action NoAction
      {
         get { return noAction; }
      }

      public ICommand ActionCommand
      {
         get { return actionCommand; }
      }

      public InstancesAction Action
      {
         get { return action; }
      }

      public string Caption
      {
         get { return caption; }
         // The setter rejects null or empty text, so a null or empty resource string makes
         // construction throw ArgumentNullException.
         set
         {
            if (String.IsNullOrEmpty(value))
            {
               throw new ArgumentNullException("value");
            }

            // MVVM Light's Set raises PropertyChanged only when the value actually differs.
            this.Set(() => this.Caption, ref this.caption, value);
         }
      }

      public string Message
      {
         get { return message; }
         set
         {
            if (String.IsNullOrEmpty(value))
            {
               throw new ArgumentNullException("value");
            }

            this.Set(() => this.Message, ref this.message, value);
         }
      }

      public bool DoNotAskAgain
      {
         get { return doNotAskAgain; }
         set { this.Set(() => this.DoNotAskAgain, ref this.doNotAskAgain, value); }
      }

      /// <summary>
      /// At construction exactly one of SingleInstanceAction and MultipleInstancesAction is true,
      /// since at least one instance is required.
      /// </summary>
      public bool SingleInstanceAction
      {
         get { return this.ActionInstances.Count == 1; }
      }

      public bool MultipleInstancesAction
      {
         get { return this.ActionInstances.Count > 1; }
      }

      public ObservableCollection<InstanceViewModel> ActionInstances
      {
         get { return actionInstances; }
      }

      private void SetActionCaption(InstancesAction action)
      {
         switch (action)
         {
            case InstancesAction.Reboot:
               Caption = Resources.ActionConfirmationViewModel_ConfirmReboot;
               return;
            case InstancesAction.Start:
               Caption = Resources.ActionConfirmationViewModel_ConfirmStart;
               return;
            case InstancesAction.Stop:
               Caption = Resources.ActionConfirmationViewModel_ConfirmStop;
               return;
            case InstancesAction.Terminate:
               Caption = Resources.ActionConfirmationViewModel_ConfirmTermination;
               return;
         }

         Caption = Resources.ActionConfirmationViewModel_DefaultCaption;
      }

      private void SetActionMessage(InstancesAction action)
      {
         // With more than one instance, the plural resource is formatted with the count. With
         // exactly one, the singular resource gets the first instance's friendly name. For
         // example, three instances being stopped format StopMessage_Multiple with 3.
         switch (action)
         {
            case InstancesAction.Reboot:
               Message = this.MultipleInstancesAction ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_RebootMessage_Multiple, ActionInstances.Count) : string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_RebootMessage_Single, FriendlyName(ActionInstances[0].InstanceId, ActionInstances[0].Name));
               return;
            case InstancesAction.Start:
               Message = this.MultipleInstancesAction ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_StartMessage_Multiple, ActionInstances.Count) : string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_StartMessage_Single, FriendlyName(ActionInstances[0].InstanceId, ActionInstances[0].Name));
               return;
            case InstancesAction.Stop:
               Message = this.MultipleInstancesAction ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_StopMessage_Multiple, ActionInstances.Count) : string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_StopMessage_Single, FriendlyName(ActionInstances[0].InstanceId, ActionInstances[0].Name));
               return;
            case InstancesAction.Terminate:
               Message = this.MultipleInstancesAction ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_TerminateMessage_Multiple, ActionInstances.Count) : string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ActionConfirmationViewModel_TerminateMessage_Single, FriendlyName(ActionInstances[0].InstanceId, ActionInstances[0].Name));
               return;
         }

         Message = Resources.ActionConfirmationViewModel_DefaultMessage;
      }
      
      /// <summary>
      /// Returns the id alone when the name is null, empty or whitespace, and otherwise "id
      /// (name)". For example, id i-1 with name web gives "i-1 (web)". A null id with no name gives
      /// an empty string.
      /// </summary>
      private string FriendlyName(string instanceId, string instanceName)
      {
         if(string.IsNullOrWhiteSpace(instanceName))
         {
            return instanceId ?? string.Empty;
         }

         return string.Format("{0} ({1})", instanceId, instanceName);
      }
   }
}
