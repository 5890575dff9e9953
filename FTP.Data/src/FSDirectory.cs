/*
 * Base for directory-like nodes in an in-memory file tree, holding child elements and the lookups
 * that walk them. Children are matched by FullPath rather than by reference, so AddChild,
 * IsParentOf and Reach all agree with FSElement.Equals. IsParentOf tests whether an element lies
 * anywhere below this node. Reach uses it to pick the single branch to descend when it builds the
 * chain of nodes down to a target.
 */
using System.Collections.Generic;
using System.Linq;

namespace FTP.Data
{
    public abstract class FSDirectory : FSElement
    {
        public FSDirectory(string name, string fullPath)
            : base(name, fullPath)
        {
            this.Childs = new List<FSElement>();
        }

        /// <summary>
        /// The copy starts with an empty child list; the base constructor copies only the element
        /// fields, including the same Parent reference.
        /// </summary>
        public FSDirectory(FSDirectory directory)
            : base(directory)
        {
            this.Childs = new List<FSElement>();
        }

        public List<FSElement> Childs { get; set; }

        public List<FSElement> ChildsFolders
        {
            get
            {
                var res = new List<FSElement>();
                for (int i = 0; i < this.Childs.Count; i++)
                {
                    FSElement element = Childs[i];
                    if (element is FSDirectory)
                        res.Add(element);
                }

                return res;
            }
        }

        public void AddChild(FSElement element)
        {
            lock (Childs)
            {
                // Skips any element whose FullPath is already present, so adding a duplicate path
                // neither replaces the existing child nor changes the new element's Parent.
                if (this.Childs.FirstOrDefault(elt => elt.FullPath.Equals(element.FullPath)) == null)
                {
                    element.Parent = this;
                    this.Childs.Add(element);
                }
            }
        }

        public void RemoveChild(FSElement element)
        {
            this.Childs.Remove(element);
        }

        public void ListChild()
        {
            foreach (FSElement child in this.Childs)
            {
            }
        }

        /// <summary>
        /// Depth-first search over every descendant by FullPath; true means the element is a child,
        /// grandchild or deeper.
        /// </summary>
        public bool IsParentOf(FSElement element)
        {
            for (int i = 0; i < this.Childs.Count; i++)
            {
                FSElement el = this.Childs[i];
                if (el.FullPath.Equals(element.FullPath))
                    return true;

                if (el is FSDirectory)
                {
                    if (((FSDirectory)el).IsParentOf(element))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the chain from one of this node's children down to the target, e.g. root &gt; A
        /// &gt; B &gt; target gives [A, B, target]; an empty list means the target is not below
        /// this node.
        /// </summary>
        public List<FSElement> Reach(FSElement element)
        {
            var res = new List<FSElement>();
            foreach (FSElement el in this.Childs)
            {
                if (el.FullPath.Equals(element.FullPath))
                    res.Add(el);
                else if (el is FSDirectory)
                {
                    // Only the first child directory that contains the target is followed, and
                    // then the loop stops.
                    if (((FSDirectory)el).IsParentOf(element))
                    {
                        res.Add(el); // We add the parent
                        res.AddRange(((FSDirectory)el).Reach(element)); // We add the parents childs (if any)
                        break;
                    }
                }
            }

            return res;
        }

        public static FSDirectory CreateByCopy(FSDirectory directory)
        {
            if (directory is FSFolder)
                return new FSFolder((FSFolder)directory);
            else if (directory is FSComputer)
                return new FSComputer((FSComputer)directory);
            else if (directory is FSShare)
                return new FSShare((FSShare)directory);

            // Any type not matched above is cast to FSDrive, which throws InvalidCastException for
            // other FSDirectory subclasses.
            return new FSDrive((FSDrive)directory);
        }
    }
}
