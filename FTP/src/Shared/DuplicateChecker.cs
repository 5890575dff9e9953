using FTP.Data;
using FTP.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace FTP.Shared
{
	/// <summary>
	/// Abstract class that forces inheriting classes to implement a way to search for next conflict-free name.
	/// </summary>
	public abstract class DuplicateChecker
	{
		/// <summary>
		/// Finds a new name that can be used without overriding any existing item.
		/// </summary>
		/// <param name="name">The item's name that we want to check the availability of.</param>
		/// <param name="targetFolderContent">List of the children of the target folder, with each item being a ElementViewModel.</param>
		/// <param name="startIndex">The number we start searching by and we'll keep up until we find a name that has no conflicts.</param>
		/// <returns>New name that can be safely used.</returns>
		protected static string FindNewName( string name, List<ElementViewModel> targetFolderContent, ref int startIndex )
		{
			// Projects to names so all overloads share the string search below.
			return FindNewName( name, targetFolderContent.Select( evm => evm.Name ).ToList(), ref startIndex );
		}

		/// <summary>
		/// Finds a new name that can be used without overriding any existing item.
		/// </summary>
		/// <param name="name">The item's name that we want to check the availability of.</param>
		/// <param name="targetFolderContent">
		/// List of the children of the target folder, with each item being a FSElement.
		/// </param>
		/// <param name="startIndex">The number we start searching by and we'll keep up until we find a name that has no conflicts.</param>
		/// <returns>New name that can be safely used.</returns>
		protected static string FindNewName( string name, List<FSElement> targetFolderContent, ref int startIndex )
		{
			return FindNewName( name, targetFolderContent.Select( fse => fse.Name ).ToList(), ref startIndex );
		}

		/// <summary>
		/// Finds a new name that can be used without overriding any existing item.
		/// </summary>
		/// <param name="name">The item's name that we want to check the availability of.</param>
		/// <param name="targetFolderContent">
		/// List of the names of children of the target folder.
		/// </param>
		/// <param name="startIndex">The number we start searching by and we'll keep up until we find a name that has no conflicts.</param>
		/// <returns>New name that can be safely used.</returns>
		protected static string FindNewName( string name, List<string> targetFolderContent, ref int startIndex )
		{
			string generatedName = null;
			int index = startIndex;
			// Loops until a free name is found; it always ends because the list is finite and
			// index keeps growing.
			while ( generatedName == null )
			{
				// The index goes between stem and extension, e.g. "a.txt" with index 2 gives "a
				// (2).txt"; a name already carrying "(n)" gets a second suffix.
				string testName = string.Format( "{0} ({1}){2}", Tools.GetFileNameWithoutExtension( name ), index, Tools.GetExtension( name ) );
				// Matching is exact and case-sensitive, so "A (2).txt" does not block "a (2).txt".
				if ( !targetFolderContent.Exists( s => s == testName ) )
				{
					generatedName = testName;
					// startIndex is updated only to the index actually used, letting callers
					// continue numbering after it.
					startIndex = index;
				}
				index++;
			}
			return generatedName;
		}
	}
}
