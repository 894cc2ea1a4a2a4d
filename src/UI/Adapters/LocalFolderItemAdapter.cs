/*
 * Shows a folder tree as a flat, indented RecyclerView list that the user can expand and select
 * in. Each LocalFolderItemNode wraps one Java.IO.File, loads its subfolders lazily on first
 * expansion, and tracks expanded, visible and selected state. The adapter keeps the root nodes in
 * ItemTree and rebuilds ItemList, the visible rows in display order, from that tree after every
 * expand or collapse. A holder's expand click flips the node's flag and raises OnExpanded, and the
 * adapter then applies Expand or Collapse and re-flattens. A row click raises OnSelected, which
 * the adapter turns into a single selection across the loaded tree before raising OnItemSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using Put.Io.Client.Android.Code.Classes.Utilities;
using Object = Java.Lang.Object;

// ReSharper disable InconsistentlySynchronizedField

namespace Put.Io.Client.Android.Code.Classes.UI.Adapters
{
    /// <summary>
    /// Mutable tree node in which InnerFileDetails stays null until ListFiles runs, so null means
    /// the children are not loaded yet rather than that there are none.
    /// </summary>
    internal class LocalFolderItemNode
    {
        public Java.IO.File FileDetail { get; internal set; }
        public bool IsExpanded { get; internal set; }
        public bool IsVisible { get; internal set; }
        public bool IsSelected { get; internal set; }
        public int Depth { get; internal set; }
        public LocalFolderItemNode[] InnerFileDetails { get; internal set; }

        public LocalFolderItemNode(Java.IO.File fileDetail)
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

        public Java.IO.File[] ListFiles()
        {
            // For a directory, this fills InnerFileDetails once with nodes for its subdirectories
            // only, sorted by name and one level deeper, then returns their File objects. Later
            // calls reuse the cached nodes, so folders added on disk afterwards are not seen. For
            // a non-directory the conditional yields null, because the trailing Select applies
            // only to the directory branch.
            var files = !FileDetail.IsDirectory ? null : (InnerFileDetails ?? (InnerFileDetails = Utilities.Utilities
                                                    .GetFiles(FileDetail)
                                                    .Where(i => i.IsDirectory)
                                                    .OrderBy(i => i.Name)
                                                    .Select(i => new LocalFolderItemNode(i)
                                                        {Depth = Depth + 1}).ToArray())).Select(i => i.FileDetail)
                                                    .ToArray();

            return files;
        }

        public void Show()
        {
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Shows only the direct children. Deeper nodes were hidden and un-expanded by Collapse, so
        /// they stay out of the flattened list until their own parent is expanded.
        /// </summary>
        public void Expand()
        {
            IsExpanded = true;
            IsVisible = true;

            if (InnerFileDetails == null) return;
            foreach (var node in InnerFileDetails)
                node.Show();
        }

        /// <summary>
        /// Recurses so that every loaded descendant ends collapsed and hidden. Reopening this node
        /// later shows its children but none of their subtrees.
        /// </summary>
        public void Collapse()
        {
            IsExpanded = false;

            if (InnerFileDetails == null) return;
            foreach (var node in InnerFileDetails)
            {
                node.Collapse();
                node.Hide();
            }
        }

        /// <summary>
        /// Only flips the flag. The holder calls this before raising OnExpanded, and the adapter's
        /// handler then calls Expand or Collapse to match the new value.
        /// </summary>
        public void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
        }
    }

    /// <summary>
    /// Binds one row's views to a node; ItemDetails is null until the first Set call, and the click
    /// handlers pass it on as it stands.
    /// </summary>
    internal class LocalFolderItemHolder : RecyclerView.ViewHolder
    {
        public View MainView;
        public LinearLayout ItemContainer;
        public LinearLayout ExpandButtonContainer;
        public ImageView ExpandButton;
        public TextView FileIcon;
        public TextView FileName;
        public LocalFolderItemNode ItemDetails;

        public event EventHandler<LocalFolderItemNode> OnExpanded;
        public event EventHandler<LocalFolderItemNode> OnSelected;

        public LocalFolderItemHolder(View itemView) : base(itemView)
        {
            MainView = itemView;
            ItemContainer = MainView.FindViewById<LinearLayout>(Resource.Id.ItemContainer);
            ExpandButtonContainer = MainView.FindViewById<LinearLayout>(Resource.Id.ExpandButtonContainer);
            ExpandButton = MainView.FindViewById<ImageView>(Resource.Id.ExpandButton);
            FileIcon = MainView.FindViewById<TextView>(Resource.Id.FileIcon);
            FileName = MainView.FindViewById<TextView>(Resource.Id.FileName);

            Utilities.Utilities.SetDefaultFont(FileName);
            Utilities.Utilities.SetIconFontTypeface1(FileIcon);

            ExpandButtonContainer.Click += ExpandButtonContainer_OnClick;
            ItemContainer.Click += ItemContainer_OnClick;

            ItemDetails = null;
        }

        public void Set(LocalFolderItemNode itemNode)
        {
            ItemDetails = itemNode;

            ItemContainer.SetBackgroundResource(itemNode.IsSelected ? Resource.Color.FolderHighlightedColor : Resource.Color.ItemBackgroundColor);
            // Files get an invisible rather than gone expand button, which keeps its space so
            // their names line up with folder names at the same depth.
            ExpandButtonContainer.Visibility = itemNode.FileDetail.IsDirectory ? ViewStates.Visible
                : ViewStates.Invisible;

            ExpandButton.SetBackgroundResource(itemNode.IsExpanded ? Resource.Mipmap.ic_expand_less_black_24px
                : Resource.Mipmap.ic_chevron_right_black_24px_1);

            FileIcon.Text = MainView.Context.GetString(itemNode.FileDetail.IsDirectory
                ? Resource.String.icon_folder_closed
                : Resource.String.icon_folder_closed2);

            FileName.Text = itemNode.FileDetail.Name;

            // Indents by 30 pixels per level, e.g. Depth 2 gives a left padding of 60.
            ItemContainer.SetPadding(30 * ItemDetails.Depth, 0, 0, 0);

            if (itemNode.FileDetail.IsDirectory)
            {
                Utilities.Utilities.SetIconFontTypeface1(FileIcon);
            }
            else
            {
                Utilities.Utilities.SetIconFontTypeface2(FileIcon);
            }
        }

        private void ExpandButtonContainer_OnClick(object sender, EventArgs eventArgs)
        {
            ItemDetails.ToggleExpand();
            OnExpanded?.Invoke(this, ItemDetails);
        }

        private void ItemContainer_OnClick(object sender, EventArgs eventArgs)
        {
            OnSelected?.Invoke(this, ItemDetails);
        }
    }

    /// <summary>
    /// ItemTree holds only the root nodes and is the source of truth; ItemList is derived from it
    /// and is what ItemCount and OnBindViewHolder read.
    /// </summary>
    internal class LocalFolderItemAdapter : RecyclerView.Adapter
    {
        private Activity _context;
        private RecyclerView _listView;

        private List<LocalFolderItemNode> ItemTree;
        private List<LocalFolderItemNode> ItemList;

        public override int ItemCount => ItemList.Count;

        public event EventHandler<LocalFolderItemNode> OnItemSelected;

        public LocalFolderItemAdapter(Activity context, RecyclerView listView, params Java.IO.File[] rootFolders)
        {
            _context = context;
            _listView = listView;

            ItemList = rootFolders
                .Select((i) => new LocalFolderItemNode(i))
                .ToList();
            // Nodes built from rootFolders all start with Depth 0, so this filter keeps every
            // root.
            ItemTree = ItemList
                .Where(i => i.Depth == 0)
                .ToList();
        }

        public void Init()
        {
            // Opens the root automatically only when there is exactly one and it is still closed;
            // otherwise nothing changes. It mirrors a click by toggling first and then running the
            // expand handler.
            if (ItemTree.Count != 1) return;
            var initialNode = ItemTree.First();
            if (initialNode.IsExpanded) return;

            initialNode.ToggleExpand();
            ItemHolder_OnExpanded(null, initialNode);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var localFolderItemHolder = (LocalFolderItemHolder)holder;
            localFolderItemHolder.Set(ItemList[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.LocalFolderItem, parent,
                false);

            var holder = new LocalFolderItemHolder(itemView);
            holder.OnExpanded += ItemHolder_OnExpanded;
            holder.OnSelected += ItemHolder_OnSelected;

            return holder;
        }

        private void ItemHolder_OnSelected(object sender, LocalFolderItemNode LocalFolderItemNode)
        {
            // Clicks on file rows are ignored. Every loaded node is compared by absolute path, so
            // only the clicked path stays selected and any earlier selection is cleared before the
            // list is redrawn.
            if (!LocalFolderItemNode.FileDetail.IsDirectory) return;
            foreach (var itemNode in ItemTree)
                SetSelectedInTree(itemNode, LocalFolderItemNode.FileDetail.AbsolutePath);

            NotifyDataSetChanged();

            OnItemSelected?.Invoke(this, LocalFolderItemNode);
        }

        private static void SetSelectedInTree(LocalFolderItemNode node, string absolutePath)
        {
            node.IsSelected = node.FileDetail.AbsolutePath == absolutePath;

            if (node.InnerFileDetails == null) return;
            foreach (var innerNode in node.InnerFileDetails)
                SetSelectedInTree(innerNode, absolutePath);
        }

        private void ItemHolder_OnExpanded(object sender, LocalFolderItemNode LocalFolderItemNode)
        {
            if (LocalFolderItemNode.IsExpanded)
                LocalFolderItemNode.Expand();
            else
                LocalFolderItemNode.Collapse();

            // On first expansion the node's subfolders are loaded here, finding the node's row by
            // absolute path.
            for (var i = 0; i < ItemList.Count; i++)
            {
                var node = ItemList[i];

                if (node.FileDetail.AbsolutePath != LocalFolderItemNode.FileDetail.AbsolutePath)
                    continue;

                if (LocalFolderItemNode.InnerFileDetails != null) break;

                LocalFolderItemNode.ListFiles();

                ItemList.InsertRange(i + 1, LocalFolderItemNode.InnerFileDetails);

                break;
            }

            // ItemList is then rebuilt from the roots, so visibility and expansion flags alone
            // decide the rows. For example, root A expanded with children B and C gives A, B, C,
            // and collapsing A leaves just A.
            ItemList.Clear();

            foreach (var node in ItemTree
                .Where(i => i.Depth == 0))
            {
                ItemList.AddRange(FlattenItemNodeHierarchy(node));
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Depth-first pre-order walk: a node is added if visible, and its children are walked only
        /// when it is expanded and they are loaded.
        /// </summary>
        private List<LocalFolderItemNode> FlattenItemNodeHierarchy(LocalFolderItemNode node)
        {
            var list = new List<LocalFolderItemNode>();

            if (node.IsVisible)
                list.Add(node);

            if (!node.IsExpanded || node.InnerFileDetails == null) return list;

            foreach (var innerNode in node.InnerFileDetails)
            {
                list.AddRange(FlattenItemNodeHierarchy(innerNode));
            }

            return list;
        }
    }
}
