using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Amazon.Scvmm.ViewModel.Commands
{
   // Using a ListCollectionView to data bind a GridView results in a very poor data grid experience.
   // This command is being used for updating the underlying data of a GridView instead of explicitly manipulating the ItemSource.
   public class SyncCollectionsCommand<T> : ICommand where T : class
   {
      /// <summary>
      /// The bound list is updated in place rather than replaced, so the grid keeps its own view
      /// over the same instance.
      /// </summary>
      private IList<T> targetList;
      private Action<T> itemAddedAction;
      private Action<T> itemRemovedAction;

      public SyncCollectionsCommand(IList<T> targetList) : this(targetList, null, null)
      {
      }

      public SyncCollectionsCommand(IList<T> targetList, Action<T> itemAddedAction, Action<T> itemRemovedAction)
      {
         if (targetList == null)
         {
            throw new ArgumentNullException("targetList");
         }

         this.targetList = targetList;
         this.itemAddedAction = itemAddedAction;
         this.itemRemovedAction = itemRemovedAction;
      }

      public bool CanExecute(object parameter)
      {
         return true;
      }

      public event EventHandler CanExecuteChanged;

      /// <summary>
      /// The parameter is the fresh source list; anything that is not a non-empty IList whose first
      /// element is a T is treated as no data, and the target ends up empty.
      /// </summary>
      public void Execute(object parameter)
      {
         var sourceList = parameter as IList;
         IEnumerable<T> sourcelist = null;
         // Only the first element is type-checked; Cast<T> throws later during enumeration if a
         // later element is not a T.
         if ((sourceList != null) && (sourceList.Count > 0) && (sourceList[0] is T))
         {
            sourcelist = sourceList.Cast<T>();
         }
         // Clearing comes before re-adding, so itemRemovedAction sees the old items while the new
         // list is available for comparison.
         ClearTargetList(sourcelist);
         if (sourcelist != null)
         {
            foreach (var item in sourcelist)
            {
               targetList.Add(item);
               if (this.itemAddedAction != null)
               {
                  this.itemAddedAction(item);
               }
            }
         }
      }

      /// <summary>
      /// Completely clears the target list.
      /// </summary>
      private void ClearTargetList(IEnumerable<T> sourceItems)
      {
         // Removes items one by one from the front so each removal raises its own change
         // notification and can be checked against the source.
         if (targetList.Any())
         {
            while (targetList.Any())
            {
               var item = targetList.First();
               targetList.Remove(item);

               if (itemRemovedAction == null)
               {
                  continue;
               }

               // If the item did not exist in source collection, remove it e.g. it has been terminated
               if (sourceItems != null)
               {
                  // Items still present in the source are removed and added back without the
                  // removed callback; only vanished items get it. Contains is a linear scan, so
                  // the cost is quadratic in list size.
                  if (!sourceItems.Contains(item))
                  {
                     itemRemovedAction(item);
                  }
               }
               else // There was no new collection to compare - always remove
               {
                  itemRemovedAction(item);
               }
            }
         }
      }
   }
}
