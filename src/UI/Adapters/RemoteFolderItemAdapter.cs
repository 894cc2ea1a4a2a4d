/*
 * Shows a tree of remote folders in a RecyclerView, where child folders are fetched on demand.
 * Expanding a folder that has not been listed raises OnItemExpanding and requests its listing
 * through Directory.GetFileList, recording the request id in _requestIdContainer. Replies arrive
 * through the Directory.OnFileListReceived event and are accepted only if successful and matching
 * a recorded id. An accepted reply is sorted by name and reduced to folder nodes one level deeper,
 * and then ItemList is rebuilt on the UI thread. Selection is applied by Id across the whole tree.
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
using Put.Io.Client.Android.Code.Classes.Entities;
using Put.Io.Client.Android.Code.Classes.Utilities;

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    class RemoteFolderItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        ///     Contains complete tree
        /// </summary>
        List<RemoteFolderItemNode> ItemTree;

        /// <summary>
        ///     Flattened/Filtered Items from the ItemTree
        ///     Contains only currently visible contents
        /// </summary>
        private List<RemoteFolderItemNode> ItemList;

        private RequestIdListContainer _requestIdContainer;
        Activity _context;
        RecyclerView _listView;

        public event EventHandler<RemoteFolderItemNode> OnItemSelected;
        /// <summary>
        /// Raised just before a listing request is sent for a folder with no children yet.
        /// </summary>
        public event EventHandler<Directory> OnItemExpanding;
        /// <summary>
        /// Raised when an accepted listing reply arrives, before the rows are rebuilt.
        /// </summary>
        public event EventHandler<Directory> OnItemExpanded;

        public RemoteFolderItemAdapter(Activity context, RecyclerView listView, params Directory[] rootFolders)
        {
            _context = context;
            _listView = listView;

            //Create ItemList
            ItemList = rootFolders.Select(i => new RemoteFolderItemNode(i)).ToList();

            //Create ItemTree
            ItemTree = ItemList
                .Where(i => i.Depth == 0)
                .ToList();

            // Ids of listing requests sent by this adapter. A reply is matched against them and
            // then removed.
            _requestIdContainer = new RequestIdListContainer();

            // The handler is attached through the Directory type, so it receives replies for any
            // directory; the request-id check filters them.
            Directory.OnFileListReceived += Directory_OnFileListReceived;
        }

        /// <summary>
        /// With exactly one root, it opens that root as if its expand button were tapped. Any other
        /// count leaves the tree as built.
        /// </summary>
        public void Init()
        {
            if (ItemTree.Count == 1)
            {
                //If only one root folder available, open it
                var temp = ItemTree.First();
                if (!temp.IsExpanded)
                {
                    temp.ToggleExpandStatus();
                    ItemHolder_OnExpanded(null, temp);
                }
            }
        }

        private void Directory_OnFileListReceived(File sender, List<File> filesLoaded, RemoteActionStatus actionStatus, long requestId
            )
        {
            // Ignores failed replies and any to a listing this adapter did not ask for; each
            // expansion's reply is taken once, whichever comes back first.
            if (!(actionStatus == RemoteActionStatus.Success && _requestIdContainer.RemoveIfExists(requestId))) return;

            OnItemExpanded?.Invoke(this, sender as Directory);
            // Children are shown alphabetically by FileName.
            filesLoaded = filesLoaded.OrderBy(i => i.FileName).ToList();
            // The reply may come from a background thread, so AddItemsToList switches to the UI
            // thread itself.
            AddItemsToList(sender as Directory, filesLoaded);
        }

        public override int ItemCount => ItemList.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            RemoteFolderItemHolder itemRow = holder as RemoteFolderItemHolder;
            itemRow.Set(ItemList[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(
                Resource.Layout.RowRemoteFolderTreeView, parent, false);

            RemoteFolderItemHolder viewHolder = new RemoteFolderItemHolder(view);
            viewHolder.OnExpanded += ItemHolder_OnExpanded;
            viewHolder.OnSelected += ItemHolder_OnSelected;
            return viewHolder;
        }

        /// <summary>
        /// Any folder can be picked; selection is matched by Id across the whole tree, collapsed
        /// nodes included, so exactly one row is highlighted.
        /// </summary>
        private void ItemHolder_OnSelected(object sender, RemoteFolderItemNode remoteFolderItemNode)
        {
            foreach (var item in ItemTree)
                SetSelectedInTree(item, remoteFolderItemNode.DirDetail.Id);
            NotifyDataSetChanged();

            OnItemSelected?.Invoke(this, remoteFolderItemNode);
        }

        /// <summary>
        /// Recurses into every listed child whether or not it is expanded, so hidden rows also get
        /// the cleared or set flag.
        /// </summary>
        private static void SetSelectedInTree(RemoteFolderItemNode node, long? id)
        {
            node.IsSelected = node.DirDetail.Id == id;

            if (node.InnerFileDetails == null) return;
            foreach (var innerNode in node.InnerFileDetails)
                SetSelectedInTree(innerNode, id);
        }

        /// <summary>
        /// The holder has already flipped IsExpanded, so this applies the new state to child
        /// visibility. A folder not yet listed gets a request here, and its rows appear later when
        /// the reply comes back.
        /// </summary>
        private void ItemHolder_OnExpanded(object sender, RemoteFolderItemNode remoteFolderItemNode)
        {
            if (remoteFolderItemNode.IsExpanded)
                remoteFolderItemNode.SetAsExpanded();
            else
                remoteFolderItemNode.SetAsCollapsed();

            if (remoteFolderItemNode.InnerFileDetails == null)
            {
                //Raise event stating item is being expanded 
                OnItemExpanding?.Invoke(this, remoteFolderItemNode.DirDetail);

                remoteFolderItemNode.DirDetail.GetFileList(_requestIdContainer, false);
                return;
            }

            // Passing null keeps the existing child nodes, and with them their own expanded and
            // selected state.
            AddItemsToList(remoteFolderItemNode.DirDetail, null);
        }

        private List<RemoteFolderItemNode> FlattenItemNodeHierarchy(RemoteFolderItemNode node)
        {
            var retval = new List<RemoteFolderItemNode>();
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

        /// <summary>
        /// If _context is null, nothing runs. When listOfFiles is given, the parent's children are
        /// replaced by nodes for its folders only, each one level deeper. Example: a parent at
        /// Depth 1 whose reply holds folders X and Y and one file Z gets two child nodes at Depth
        /// 2. The parent must be a row in ItemList, or the new children are not attached.
        /// </summary>
        public void AddItemsToList(Directory parent, List<File> listOfFiles)
        {
            _context?.RunOnUiThread(() =>
            {
                for (var i = 0; i < ItemList.Count; i++)
                {
                    var item = ItemList[i];
                    if (item.DirDetail.Id == parent.Id)
                    {
                        // Null means the existing children are reused, as when an already listed
                        // folder is expanded again.
                        if (listOfFiles != null)
                        {
                            item.InnerFileDetails = listOfFiles
                                .Where(ii => ii.TypeOfFile == FileType.Folder)
                                .Select(ii => new RemoteFolderItemNode((Directory)ii) { Depth = item.Depth + 1 })
                                .ToArray();
                        }

                        ItemList.InsertRange(i + 1, item.InnerFileDetails);
                        break;
                    }
                }

                //Flatten heirarchy from ItemTree and re-populate ItemList
                ItemList.Clear();
                foreach (var rootFolder in ItemTree.Where(i => i.Depth == 0))
                {
                    ItemList.AddRange(FlattenItemNodeHierarchy(rootFolder));
                }

                NotifyDataSetChanged();
            });
        }
    }
}
