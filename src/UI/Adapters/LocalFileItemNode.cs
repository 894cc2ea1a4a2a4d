/*
 * Models one entry of a local file tree, wrapping a Java.IO.File together with the expand,
 * visibility, selection and depth state the list needs. Child nodes are built lazily by ListFiles
 * and cached in InnerFileDetails. Expand and Collapse then change the visibility of those cached
 * children.
 */
using System.Linq;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    internal class LocalFileItemNode
    {
        public Java.IO.File FileDetail { get; internal set; }
        public bool IsExpanded { get; internal set; }
        public bool IsVisible { get; internal set; }
        public bool IsSelected { get; internal set; }
        public int Depth { get; internal set; }

        /// <summary>
        /// Stays null until ListFiles is called on a directory, and stays null for plain files.
        /// Expand and Collapse only reach children that ListFiles has already built.
        /// </summary>
        public LocalFileItemNode[] InnerFileDetails { get; internal set; }

        public LocalFileItemNode(Java.IO.File fileDetail)
        {
            FileDetail = fileDetail;
            IsExpanded = false;
            IsVisible = true;
            IsSelected = false;
            Depth = 0;
            InnerFileDetails = null;
        }

        public void SetExpandedStatus(bool isExpanded)
        {
            IsExpanded = isExpanded;
        }

        public Java.IO.File[] ListFiles(LocalFileFilterCache.LocalFileFilterMethod filter)
        {
            // The first call builds and caches the child nodes; later calls reuse them and ignore
            // the filter passed in. Directories always pass the filter, and a null filter keeps
            // every entry. Children are sorted by name and given Depth + 1, so a child of a Depth
            // 1 folder gets Depth 2. For a non-directory the method returns null.
            return !FileDetail.IsDirectory ? null : (InnerFileDetails ?? (InnerFileDetails = Utilities.Utilities.GetFiles(FileDetail).Where(i => i.IsDirectory || filter == null || filter(i)).OrderBy(i => i.Name).Select(i => new LocalFileItemNode(i) { Depth = Depth + 1 }).ToArray())).Select(i => i.FileDetail).ToArray();
        }

        public void Show()
        {
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void Expand()
        {
            IsExpanded = true;
            IsVisible = true;
            // Only direct children are shown here; their own children stay as they were left.
            if (InnerFileDetails != null)
            {
                foreach (var innerFileDetail in InnerFileDetails)
                    innerFileDetail.Show();
            }
        }

        public void Collapse()
        {
            IsExpanded = false;
            // Collapsing works recursively, so every cached descendant is collapsed and hidden,
            // not only the direct children.
            if (InnerFileDetails != null)
            {
                foreach (var innerFileDetail in InnerFileDetails)
                {
                    innerFileDetail.Collapse();
                    innerFileDetail.Hide();
                }
            }
        }

        public void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
        }
    }
}
