/*
 * Shows local folders and files as an expandable tree in a RecyclerView. The constructor wraps
 * each root File in a node, and the nodes with Depth 0 become the ItemTree roots. ItemList holds
 * the rows bound by position. When a row holder reports an expand, the folder's contents are
 * listed once through the filter, and then ItemList is rebuilt by walking the tree from its roots.
 * When a row holder reports a select, the chosen file is highlighted and the event is forwarded.
 * Init opens a lone root automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Put.Io.Client.Android.Code.Classes.Utilities.Caches;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{

    /// <summary>
    ///     RecyclerView Adapter for listing local folders/file as a tree structure;
    ///     Expected to be used with LinearLayoutManager;
    /// </summary>
    class LocalFileItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        ///     Contains complete tree
        /// </summary>
        List<LocalFileItemNode> ItemTree;

        /// <summary>
        ///     Flattened/Filtered Items from the ItemTree
        ///     Contains only currently visible contents
        /// </summary>
        private List<LocalFileItemNode> ItemList;


        /// <summary>
        /// Passed to ListFiles the first time a folder's contents are read.
        /// </summary>
        private LocalFileFilterCache.LocalFileFilterMethod _filter;
        Activity _context;
        RecyclerView _listView;

        public event EventHandler<LocalFileItemNode> OnItemSelected;

        /// <summary>
        /// Only nodes reporting Depth 0 go into ItemTree. Any other node stays in the initial
        /// ItemList only until the first rebuild, which flattens from ItemTree alone.
        /// </summary>
        public LocalFileItemAdapter(Activity context, RecyclerView listView, LocalFileFilterCache.LocalFileFilterMethod filter, params Java.IO.File[] rootFolders)
        {
            _context = context;
            _listView = listView;
            _filter = filter;

            //Create ItemList
            ItemList = rootFolders.Select(i => new LocalFileItemNode(i)).ToList();

            //Create ItemTree
            ItemTree = ItemList
                .Where(i => i.Depth == 0)
                .ToList();
        }

        /// <summary>
        /// With exactly one root, it opens that root and runs the expansion handler with a null
        /// sender, as a tap on its expand button would. With zero or several roots, nothing
        /// happens. The IsExpanded check keeps an already open root from being toggled shut.
        /// </summary>
        public void Init()
        {
            if (ItemTree.Count == 1)
            {
                //If only one root folder available, open it
                LocalFileItemNode temp = ItemTree.First();
                if (!temp.IsExpanded)
                {
                    temp.ToggleExpand();
                    ItemHolder_OnExpanded(null, temp);
                }
            }
        }

        public override int ItemCount => ItemList.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast relies on every holder coming from OnCreateViewHolder.
            LocalFileItemHolder itemRow = holder as LocalFileItemHolder;
            itemRow.Set(ItemList[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(
                Resource.Layout.RowFolderTreeView, parent, false);
            
            LocalFileItemHolder viewHolder = new LocalFileItemHolder(view);
            // Every created or recycled holder reports back to this adapter, so one pair of
            // handlers serves all rows.
            viewHolder.OnExpanded += ItemHolder_OnExpanded;
            viewHolder.OnSelected += ItemHolder_OnSelected;
            return viewHolder;
        }

        /// <summary>
        /// Folders are ignored, so only files can be chosen. Rows are compared by AbsolutePath, and
        /// IsSelected is reset across the rows currently in ItemList before listeners are told.
        /// </summary>
        private void ItemHolder_OnSelected(object sender, LocalFileItemNode localFileItemNode)
        {
            if (!localFileItemNode.FileDetail.IsFile)
                return;

            foreach (var item in ItemList)
                item.IsSelected = (item.FileDetail.AbsolutePath == localFileItemNode.FileDetail.AbsolutePath);
            NotifyDataSetChanged();

            OnItemSelected?.Invoke(this,localFileItemNode);
        }

        /// <summary>
        /// IsExpanded already holds the new state, set by ToggleExpand before this call, as Init
        /// shows. The visible rows come from the rebuild at the end, not from the search loop.
        /// </summary>
        private void ItemHolder_OnExpanded(object sender, LocalFileItemNode localFileItemNode)
        {
            if (localFileItemNode.IsExpanded)
                localFileItemNode.Expand();
            else
                localFileItemNode.Collapse();

            for (var i = 0; i < ItemList.Count; i++)
            {
                var item = ItemList[i];
                if (item.FileDetail.AbsolutePath != localFileItemNode.FileDetail.AbsolutePath) continue;
                // The folder was already listed, so its contents are not read from disk again.
                if (localFileItemNode.InnerFileDetails != null) break;
                localFileItemNode.ListFiles(_filter);
                // ListFiles can leave InnerFileDetails null, in which case there is nothing to
                // insert.
                if (localFileItemNode.InnerFileDetails == null) break;
                ItemList.InsertRange(i + 1, localFileItemNode.InnerFileDetails);
                break;
            }

            //Flatten heirarchy from ItemTree and re-populate ItemList
            ItemList.Clear();
            foreach (var rootFolder in ItemTree.Where(i => i.Depth == 0))
            {
                ItemList.AddRange(FlattenItemNodeHierarchy(rootFolder));
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// A depth-first walk in which a node is included when visible, and its children are
        /// visited only when it is expanded and already listed. Example: root A is expanded with
        /// children B and D, and B is collapsed but listed with child C. The result is A, B, D.
        /// </summary>
        private List<LocalFileItemNode> FlattenItemNodeHierarchy(LocalFileItemNode node)
        {
            var retval = new List<LocalFileItemNode>();
            if (node.IsVisible)
            {
                retval.Add(node);
            }

            if (node.IsExpanded && node.InnerFileDetails != null)
            {
                foreach (var innerNode in node.InnerFileDetails)
                {
                    retval.AddRange(FlattenItemNodeHierarchy(innerNode));
                }
            }

            return retval;
        }
    }
}
