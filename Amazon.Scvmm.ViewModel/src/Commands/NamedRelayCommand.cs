using GalaSoft.MvvmLight.CommandWpf;
using System;

namespace Amazon.Scvmm.ViewModel.Commands
{
   /// <summary>
   /// Extension of <see cref="RelayCommand"/> that provides a new public <see cref="DisplayName"/> member with information about the Command. 
   /// </summary>
   public class NamedRelayCommand : RelayCommand
   {
      /// <summary>
      /// Init with action to execute.
      /// </summary>
      /// <param name="displayName">A public name providing information about the Command.</param>
      /// <param name="execute">The logic to execute.</param>
      public NamedRelayCommand(string displayName, Action execute)
         : this(displayName, execute, null)
      {
      }

      /// <summary>
      /// Init with action to execute and optional check
      /// to see if action can execute.
      /// </summary>
      /// <param name="displayName">A public name providing information about the Command.</param>
      /// <param name="execute">The logic to execute.</param>
      /// <param name="canExecute">A function to check whether execution can proceed.</param>
      public NamedRelayCommand(string displayName, Action execute, Func<bool> canExecute) : base(execute, canExecute)
      {
         // An empty name is rejected as well as null, though both report ArgumentNullException.
         if (string.IsNullOrEmpty(displayName))
         {
            throw new ArgumentNullException("displayName");
         }

         this.DisplayName = displayName;
      }

      /// <summary>
      /// Set once in the constructor; the name is meant for display, for example as a menu or
      /// button caption.
      /// </summary>
      public string DisplayName { get; private set; }
   }

   /// <summary>
   /// A command whose parameter is of a specific type.
   /// </summary>
   /// <typeparam name="T">The type of the command parameter.</typeparam>
   public class NamedRelayCommand<T> : RelayCommand<T>
   {
      public NamedRelayCommand(string displayName, Action<T> execute)
         : this(displayName, execute, null)
      {
      }

      /// <summary>
      /// Same rule as the non-generic form: a null or empty display name throws before the command
      /// can be used.
      /// </summary>
      public NamedRelayCommand(string displayName, Action<T> execute, Func<T, bool> canExecute) : base(execute, canExecute)
      {
         if (string.IsNullOrEmpty(displayName))
         {
            throw new ArgumentNullException("displayName");
         }

         this.DisplayName = displayName;
      }

      public string DisplayName { get; private set; }
   }
}
