/*
 * Holds the tree state of one remote folder. It wraps a Directory with expanded, visible, selected
 * and depth flags, plus child nodes that stay null until the folder is listed. A new node starts
 * collapsed, visible, unselected, at depth 0. ToggleExpandStatus only flips the flag; the adapter
 * then calls SetAsExpanded or SetAsCollapsed to update the children. Collapsing hides every listed
 * descendant, while expanding reveals only direct children.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    class RemoteFolderItemNode
    {
        public Directory DirDetail { get; internal set; }
        public bool IsExpanded { get; internal set; }
        public bool IsVisible { get; internal set; }
        public bool IsSelected { get; internal set; }
        public int Depth { get; internal set; }

        /// <summary>
        /// null if not listed yet
        /// </summary>
        public RemoteFolderItemNode[] InnerFileDetails { get; internal set; }

        public RemoteFolderItemNode(Directory dirDetail)
        {
            DirDetail = dirDetail;
            IsExpanded = false;
            IsVisible = true;
            IsSelected = false;
            // Child nodes get their depth from the adapter, one more than their parent.
            Depth = 0;
            InnerFileDetails = null;
        }

        public void SetExpandedStatus(bool isExpanded)
        {
            IsExpanded = isExpanded;
        }

        public void SetAsVisible()
        {
            IsVisible = true;
        }

        public void SetAsHidden()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Only direct children are made visible. Deeper nodes stay hidden from an earlier collapse
        /// until their own parent is expanded.
        /// </summary>
        public void SetAsExpanded()
        {
            //Expanded folder is always visible
            IsExpanded = true;
            IsVisible = true;

            //Folders/Innerfiles should be visible
            if (InnerFileDetails != null)
            {
                foreach (var innerFile in InnerFileDetails)
                {
                    innerFile.SetAsVisible();
                }
            }
        }

        /// <summary>
        /// The node itself stays visible. Every listed descendant is collapsed and hidden
        /// recursively.
        /// </summary>
        public void SetAsCollapsed()
        {
            //Set folders/files as collapsed & hidden
            IsExpanded = false;
            if (InnerFileDetails != null)
            {
                foreach (var innerFile in InnerFileDetails)
                {
                    innerFile.SetAsCollapsed();
                    innerFile.SetAsHidden();
                }
            }
        }

        /// <summary>
        /// Child visibility is left unchanged here.
        /// </summary>
        public void ToggleExpandStatus()
        {
            IsExpanded = !IsExpanded;
        }
    }
}
