/*
 * Holds twenty-two ICommand slots that views bind to for tab, file, navigation and application
 * actions. The class builds none of the commands itself, so every slot stays null until outside
 * code assigns one. Every setter follows one pattern. It returns early when the same instance is
 * assigned again. Otherwise it stores the new value and raises PropertyChanged with the property's
 * name, so bound controls pick up the replacement command.
 */
using SybeTra.Mvvm.Commands;
using System.Windows.Input;

namespace FTP.ViewModel.General
{
  public class CommandViewModel : ViewModelBase
  {
    /// <summary>
    /// Backing fields for the properties below; each holds whatever command was last assigned, or
    /// null.
    /// </summary>
    private ICommand _addTabCommand;
    private ICommand _closeTabCommand;
    private ICommand _switchTabCommand;
    private ICommand _selectTabCommand;
    private ICommand _closeApplicationCommand;
    private ICommand _renameFileCommand;
    private ICommand _deleteFileCommand;
    private ICommand _showPreferencesCommand;
    private ICommand _pasteFileCommand;
    private ICommand _cutFileCommand;
    private ICommand _backCommand;
    private ICommand _refreshCommand;
    private ICommand _disconnectCommand;
    private ICommand _openFolderCommand;
    private ICommand _newFolderCommand;
    private ICommand _forceDeleteCommand;
    private ICommand _toggleTransfersCommand;
    private ICommand _openFileCommand;
    private ICommand _openFileWithCommand;
    private ICommand _goToTabCommand;
    private ICommand _goToLastTabCommand;
    private ICommand _goToProtocolCommand;

    public ICommand AddTabCommand
    {
      get
      {
        return _addTabCommand;
      }
      set
      {
        // The == here compares ICommand references, so a new command wrapping the same action
        // still counts as a change and raises a notification.
        if (_addTabCommand == value)
          return;
        _addTabCommand = value;
        // The string must match the property name exactly; a mismatch compiles fine but leaves
        // bindings showing the old command.
        OnPropertyChanged("AddTabCommand");
      }
    }

    public ICommand CloseTabCommand
    {
      get
      {
        return _closeTabCommand;
      }
      set
      {
        // Assigning null to a slot that is already null returns here and raises nothing.
        if (_closeTabCommand == value)
          return;
        _closeTabCommand = value;
        OnPropertyChanged("CloseTabCommand");
      }
    }

    public ICommand SwitchTabCommand
    {
      get
      {
        return _switchTabCommand;
      }
      set
      {
        if (_switchTabCommand == value)
          return;
        // Store before notifying, so handlers reading SwitchTabCommand during the event see the
        // new command.
        _switchTabCommand = value;
        OnPropertyChanged("SwitchTabCommand");
      }
    }

    public ICommand SelectTabCommand
    {
      get
      {
        return _selectTabCommand;
      }
      set
      {
        if (_selectTabCommand == value)
          return;
        _selectTabCommand = value;
        OnPropertyChanged("SelectTabCommand");
      }
    }

    public ICommand CloseApplicationCommand
    {
      get
      {
        return _closeApplicationCommand;
      }
      set
      {
        // Clearing a slot that holds a command counts as a change: the field becomes null and
        // bindings are notified with a null command.
        if (_closeApplicationCommand == value)
          return;
        _closeApplicationCommand = value;
        OnPropertyChanged("CloseApplicationCommand");
      }
    }

    public ICommand RenameFileCommand
    {
      get
      {
        return _renameFileCommand;
      }
      set
      {
        if (_renameFileCommand == value)
          return;
        _renameFileCommand = value;
        OnPropertyChanged("RenameFileCommand");
      }
    }

    public ICommand DeleteFileCommand
    {
      get
      {
        return _deleteFileCommand;
      }
      set
      {
        if (_deleteFileCommand == value)
          return;
        _deleteFileCommand = value;
        // The notification is raised on every real change, even when a binding reads the property
        // again later, so repeated swaps each trigger a rebind.
        OnPropertyChanged("DeleteFileCommand");
      }
    }

    public ICommand ShowPreferencesCommand
    {
      get
      {
        return _showPreferencesCommand;
      }
      set
      {
        if (_showPreferencesCommand == value)
          return;
        _showPreferencesCommand = value;
        OnPropertyChanged("ShowPreferencesCommand");
      }
    }

    public ICommand PasteFileCommand
    {
      get
      {
        return _pasteFileCommand;
      }
      set
      {
        if (_pasteFileCommand == value)
          return;
        _pasteFileCommand = value;
        OnPropertyChanged("PasteFileCommand");
      }
    }

    public ICommand CutFileCommand
    {
      get
      {
        return _cutFileCommand;
      }
      set
      {
        if (_cutFileCommand == value)
          return;
        _cutFileCommand = value;
        OnPropertyChanged("CutFileCommand");
      }
    }

    public ICommand BackCommand
    {
      get
      {
        return _backCommand;
      }
      set
      {
        if (_backCommand == value)
          return;
        _backCommand = value;
        // Each property notifies only its own name, so replacing BackCommand leaves bindings to
        // other commands untouched.
        OnPropertyChanged("BackCommand");
      }
    }

    public ICommand RefreshCommand
    {
      get
      {
        return _refreshCommand;
      }
      set
      {
        if (_refreshCommand == value)
          return;
        _refreshCommand = value;
        OnPropertyChanged("RefreshCommand");
      }
    }

    public ICommand DisconnectCommand
    {
      get
      {
        return _disconnectCommand;
      }
      set
      {
        if (_disconnectCommand == value)
          return;
        _disconnectCommand = value;
        // The same early return, store and notify order holds here; skipping the equality check
        // would re-raise for identical assignments.
        OnPropertyChanged("DisconnectCommand");
      }
    }

    public ICommand OpenFolderCommand
    {
      get
      {
        return _openFolderCommand;
      }
      set
      {
        if (_openFolderCommand == value)
          return;
        _openFolderCommand = value;
        OnPropertyChanged("OpenFolderCommand");
      }
    }

    public ICommand NewFolderCommand
    {
      get
      {
        return _newFolderCommand;
      }
      set
      {
        if (_newFolderCommand == value)
          return;
        _newFolderCommand = value;
        OnPropertyChanged("NewFolderCommand");
      }
    }

    public ICommand ForceDeleteCommand
    {
      get
      {
        return _forceDeleteCommand;
      }
      set
      {
        if (_forceDeleteCommand == value)
          return;
        _forceDeleteCommand = value;
        // ForceDeleteCommand is a slot separate from DeleteFileCommand; assigning one never
        // changes the other.
        OnPropertyChanged("ForceDeleteCommand");
      }
    }

    public ICommand ToggleTransfersCommand
    {
      get
      {
        return _toggleTransfersCommand;
      }
      set
      {
        if (_toggleTransfersCommand == value)
          return;
        _toggleTransfersCommand = value;
        OnPropertyChanged("ToggleTransfersCommand");
      }
    }

    public ICommand OpenFileCommand
    {
      get
      {
        return _openFileCommand;
      }
      set
      {
        if (_openFileCommand == value)
          return;
        _openFileCommand = value;
        OnPropertyChanged("OpenFileCommand");
      }
    }

    public ICommand OpenFileWithCommand
    {
      get
      {
        return _openFileWithCommand;
      }
      set
      {
        if (_openFileWithCommand == value)
          return;
        _openFileWithCommand = value;
        OnPropertyChanged("OpenFileWithCommand");
      }
    }

    public ICommand GoToTabCommand
    {
      get
      {
        return _goToTabCommand;
      }
      set
      {
        if (_goToTabCommand == value)
          return;
        _goToTabCommand = value;
        // The name passed to OnPropertyChanged matches the property, as in every setter in this
        // class.
        OnPropertyChanged("GoToTabCommand");
      }
    }

    public ICommand GoToLastTabCommand
    {
      get
      {
        return _goToLastTabCommand;
      }
      set
      {
        if (_goToLastTabCommand == value)
          return;
        _goToLastTabCommand = value;
        OnPropertyChanged("GoToLastTabCommand");
      }
    }

    public ICommand GoToProtocolCommand
    {
      get
      {
        return _goToProtocolCommand;
      }
      set
      {
        if (_goToProtocolCommand == value)
          return;
        _goToProtocolCommand = value;
        // The last slot follows the same pattern; a new command added to this class needs its own
        // field, getter and notifying setter.
        OnPropertyChanged("GoToProtocolCommand");
      }
    }
  }
}
