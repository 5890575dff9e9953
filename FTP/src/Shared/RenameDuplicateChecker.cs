using FTP.Data;
using FTP.Resources.Local;
using FTP.Shared.Extensions;
using FTP.ViewModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Generic;
using System.Linq;

namespace FTP.Shared
{
	/// <summary>
	/// Specialized duplicate checker that checks in real time the name of a file or folder that's being renamed by the user.
	/// </summary>
	public class RenameDuplicateChecker : DuplicateChecker
	{
		/// <summary>
		/// Dictionary containing a reference to the elements being renamed, as key, with their new names, as value.
		/// </summary>
		protected Dictionary<ElementViewModel, string> _newNames;

		/// <summary>
		/// Flag that's used to determine if a dialog has been opened to inform the user that there's a conflict.
		/// </summary>
		protected bool _isModalDialog;

		/// <summary>
		/// Gets a value indicating whether there is a dialog open or not.
		/// </summary>
		/// <value>True if a dialog is open, false otherwise.</value>
		public bool IsModalDialog
		{
			// The setter is empty, so the flag changes only through the field.
			get
			{
				return _isModalDialog;
			}
			private set
			{ }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameDuplicateChecker"/> class.
		/// </summary>
		public RenameDuplicateChecker()
		{
			_newNames = new Dictionary<ElementViewModel, string>();
			_isModalDialog = false;
		}

		/// <summary>
		/// Asks the user to manage the conflict floating in the system.
		/// </summary>
		/// <param name="renamingElements">The list of items being renamed.</param>
		/// <param name="folderContent">The content of the folder.</param>
		/// <param name="currentName">The current name of the item renamed.</param>
		/// <param name="newName">The name the item will receive if no conflict occurs.</param>
		/// <returns>The updated names of the items renamed.</returns>
		public Dictionary<ElementViewModel, string> AskUserToResolveConflict( List<ElementViewModel> renamingElements, List<ElementViewModel> folderContent, string currentName, string newName )
		{
			//null check
			if ( renamingElements == null || renamingElements.Count == 0 )
			{
				// Callers get null, not an empty dictionary, for an empty or null selection.
				return null;
			}
			// The same dictionary instance is reused and returned, so a previous result is
			// overwritten by the next call.
			if ( _newNames.Count > 0 )
			{
				_newNames.Clear();
			}
			//Single Item
			if ( renamingElements.Count == 1 )
			{
				RenameSingleItem( renamingElements[ 0 ], folderContent, currentName, newName );
			}
			else
			{
				RenameMultipleItems( renamingElements, folderContent, currentName, newName );
			}
			return _newNames;
		}

		/// <summary>
		/// Renames a single item.
		/// </summary>
		/// <param name="item">The item to rename.</param>
		/// <param name="folderContent">The content of the folder.</param>
		/// <param name="currentName">The current name.</param>
		/// <param name="newName">The target name.</param>
		private void RenameSingleItem( ElementViewModel item, List<ElementViewModel> folderContent, string currentName, string newName )
		{
			if ( !item.IsFolder )
			{
				string originalExtension = Tools.GetExtension( currentName );
				string extension = Tools.GetExtension( newName );
				if ( !originalExtension.Equals( extension ) )
				{
					//Display message to warn that the extension might not be the best choice
					bool mustRename = true;
					var dialogService = new DialogService();
					_isModalDialog = true;
					// ShowTaskDialog runs the callback before returning, so mustRename is already
					// set when it is checked below.
					dialogService.ShowTaskDialog( null, Strings.messageBox_renameTitle, Strings.messageBox_renameText,
								TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.Warning, res =>
								{
									if ( res == TaskDialogResult.No )
										mustRename = false;
									_isModalDialog = false;
								} );
					if ( !mustRename )
						return;
				}
			}
			// Only items of the same kind (file or folder) conflict, and the item never conflicts
			// with itself. Comparison is case-sensitive.
			if ( folderContent.Exists( o => item.IsFolder == o.IsFolder && o != item && o.Name.Equals( newName ) ) )
			{
				bool mustRename = true;
				// Numbering starts at 2 so the first copy becomes e.g. "a (2).txt", treating the
				// existing item as number 1.
				int indexName = 2;
				string generatedName = FindNewName( newName, folderContent, ref indexName );
				//Display message to warn there's a conflict and a policy is needed
				var dialogService = new DialogService();
				_isModalDialog = true;
				dialogService.ShowTaskDialog( string.Format( Strings.messageBox_renameFileInstruction, currentName, generatedName ),
							Strings.messageBox_renameFileTitle, Strings.messageBox_renameFileText,
							TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.None, res =>
							{
								_isModalDialog = false;
								if ( res == TaskDialogResult.No )
									mustRename = false;
							} );
				// Declining leaves the item out of the result, so it is not renamed at all.
				if ( mustRename )
				{
					_newNames.Add( item, generatedName );
				}
			}
			else
			{
				_newNames.Add( item, newName );
			}
		}

		/// <summary>
		/// Renames all items.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="folderContent">Content of the folder.</param>
		/// <param name="currentName">The current name of the item, before renaming.</param>
		/// <param name="newName">The name item receives in case of no conflict at all.</param>
		private void RenameMultipleItems( List<ElementViewModel> items, List<ElementViewModel> folderContent, string currentName, string newName )
		{
			string originalExtension = Tools.GetExtension( currentName );
			string extension = Tools.GetExtension( newName );
			Dictionary<string, List<ElementViewModel>> extensionsList = new Dictionary<string, List<ElementViewModel>>();
			foreach ( ElementViewModel current in items )
			{
				string currentItemExtension = Tools.GetExtension( current.Name );
				//Sort by extensions for future use
				extensionsList.GetItem( currentItemExtension ).Add( current );
			}
			// True when any extension group has more than one item; then every group is numbered,
			// even single ones, so names stay consistent.
			bool onlyMultipleItemsOnSingleExtension = ( extensionsList.Where( l => l.Value.Count > 1 ).Count() > 0 );
			foreach ( KeyValuePair<string, List<ElementViewModel>> list in extensionsList )
			{
				// Keeps the typed stem and swaps in each group's own extension, e.g. "new.txt"
				// with group ".jpg" gives "new.jpg".
				string rename = newName.Substring( 0, newName.Length - extension.Length ) + list.Key;
				if ( list.Value.Count > 1 || onlyMultipleItemsOnSingleExtension )
				{
					//Multiple files with the same extension, name and index them
					int index = 1;
					foreach ( ElementViewModel currentItem in list.Value )
					{
						// FindNewName moves index to the number it used, and the increment after
						// it makes the next item start past it, so items in one group get distinct
						// numbers.
						string newCalculatedName = FindNewName( rename, folderContent, ref index );
						index++;
						_newNames.Add( currentItem, newCalculatedName );
					}
				}
				else
				{
					//Only one item with this extension, validate the name
					ElementViewModel firstItem = list.Value.First();
					if ( folderContent.Exists( o => firstItem.IsFolder == o.IsFolder && o != firstItem && o.Name.Equals( rename ) ) )
					{
						int index = 1;
						string generatedName = FindNewName( rename, folderContent, ref index );
						_newNames.Add( firstItem, generatedName );
					}
					else
					{
						_newNames.Add( firstItem, rename );
					}
				}
			}
		}
	}
}
