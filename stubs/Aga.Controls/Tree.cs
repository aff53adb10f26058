// Stand-in for the third-party WinForms tree control library Aga.Controls (TreeViewAdv): the model
// (TreeModel, Node, TreePath), the view (TreeViewAdv, TreeNodeAdv) and its events, with only the
// members RSyncTray's code and XAML use. The view is a plain WinForms TreeView kept in step with the
// model: it shows each node's Text, with check boxes when a NodeCheckBox is among its NodeControls (a
// partly ticked node shows ticked in grey); the user's expand, collapse, tick and selection raise the
// control's events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    /// <summary>A model node; Path, Size and DateModified carry the listing data the tray keeps with it.</summary>
    public class Node
    {
        private readonly Collection<Node> _nodes;
        private CheckState _checkState;

        public Node() : this(string.Empty) { }

        public Node(string text)
        {
            Text = text;
            _nodes = new NodeCollection(this);
        }

        public string Text { get; set; }
        public CheckState CheckState { get { return _checkState; } set { _checkState = value; OnChanged(this); } }
        public bool IsLeaf { get; set; }
        public string Path { get; set; }
        public string Size { get; set; }
        public string DateModified { get; set; }
        public Node Parent { get; internal set; }
        public Collection<Node> Nodes { get { return _nodes; } }

        public override string ToString() { return Text; }

        /// <summary>Raised on the topmost node when a node under it changes its CheckState or its children.</summary>
        internal event Action<Node> Changed;
        private void OnChanged(Node node) { if (Parent != null) Parent.OnChanged(node); else if (Changed != null) Changed(node); }

        /// <summary>Keeps each child's Parent pointing at the node that holds it.</summary>
        private class NodeCollection : Collection<Node>
        {
            private readonly Node _owner;
            public NodeCollection(Node owner) { _owner = owner; }
            protected override void InsertItem(int index, Node item) { item.Parent = _owner; base.InsertItem(index, item); _owner.OnChanged(_owner); }
            protected override void SetItem(int index, Node item) { this[index].Parent = null; item.Parent = _owner; base.SetItem(index, item); _owner.OnChanged(_owner); }
            protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); _owner.OnChanged(_owner); }
            protected override void ClearItems() { foreach (Node n in this) n.Parent = null; base.ClearItems(); _owner.OnChanged(_owner); }
        }
    }

    /// <summary>A tree of Nodes under an invisible Root.</summary>
    public class TreeModel
    {
        private readonly Node _root = new Node();

        public Node Root { get { return _root; } }
        public Collection<Node> Nodes { get { return _root.Nodes; } }

        /// <summary>The path from the top level down to the node (the root itself is not part of it).</summary>
        public TreePath GetPath(Node node)
        {
            if (node == _root || node == null) return TreePath.Empty;
            Stack<object> stack = new Stack<object>();
            for (Node n = node; n != null && n != _root; n = n.Parent) stack.Push(n);
            return new TreePath(stack.ToArray());
        }
    }

    public class TreePath
    {
        public static readonly TreePath Empty = new TreePath(new object[0]);
        private readonly object[] _path;

        public TreePath(object[] path) { _path = path; }
        public object[] FullPath { get { return _path; } }
        public object LastNode { get { return _path.Length > 0 ? _path[_path.Length - 1] : null; } }
    }

    public class TreePathEventArgs : EventArgs
    {
        public TreePathEventArgs(TreePath path) { Path = path; }
        public TreePath Path { get; private set; }
    }

    public class TreeViewAdvEventArgs : EventArgs
    {
        public TreeViewAdvEventArgs(TreeNodeAdv node) { Node = node; }
        public TreeNodeAdv Node { get; private set; }
    }

    /// <summary>A view node; Tag is the model Node it shows, View the WinForms node that shows it. Its children follow the model node's children.</summary>
    public class TreeNodeAdv
    {
        private readonly TreeViewAdv _tree;
        private List<TreeNodeAdv> _children = new List<TreeNodeAdv>();
        private bool _expanded;

        internal TreeNodeAdv(TreeViewAdv tree, Node tag)
        {
            _tree = tree;
            Tag = tag;
        }

        public object Tag { get; private set; }
        internal TreeNode View { get; set; }
        private bool IsLeaf { get { Node n = Tag as Node; return n != null && n.IsLeaf; } }

        public ReadOnlyCollection<TreeNodeAdv> Children
        {
            get
            {
                Node n = Tag as Node;
                Dictionary<object, TreeNodeAdv> old = new Dictionary<object, TreeNodeAdv>();
                foreach (TreeNodeAdv c in _children) old[c.Tag] = c;
                List<TreeNodeAdv> children = new List<TreeNodeAdv>();
                if (n != null)
                    foreach (Node child in n.Nodes)
                        children.Add(old.ContainsKey(child) ? old[child] : new TreeNodeAdv(_tree, child));
                _children = children;
                return children.AsReadOnly();
            }
        }

        /// <summary>Expanding raises Expanding before and Expanded after the change; collapsing raises Collapsed after it. The view follows.</summary>
        public bool IsExpanded
        {
            get { return _expanded; }
            set
            {
                if (value == _expanded || IsLeaf) return;
                TreeViewAdvEventArgs args = new TreeViewAdvEventArgs(this);
                if (value) _tree.RaiseExpanding(args);
                _expanded = value;
                if (value) _tree.RaiseExpanded(args); else _tree.RaiseCollapsed(args);
                _tree.Show(this);
                if (!value && View != null && View.IsExpanded) View.Collapse();
            }
        }
    }

    public class TreeViewAdv : TreeView
    {
        private TreeModel _model;
        private TreeNodeAdv _root;
        private TreeNodeAdv _selected;
        private readonly Collection<NodeControl> _nodeControls = new Collection<NodeControl>();

        public TreeViewAdv() { _root = new TreeNodeAdv(this, null); }

        public event EventHandler<TreeViewAdvEventArgs> Expanding;
        public event EventHandler<TreeViewAdvEventArgs> Expanded;
        public event EventHandler<TreeViewAdvEventArgs> Collapsed;
        public event EventHandler SelectionChanged;

        public Collection<NodeControl> NodeControls { get { return _nodeControls; } }

        /// <summary>Setting a model starts a fresh view over it with nothing selected; the view then follows the model's changes.</summary>
        public TreeModel Model
        {
            get { return _model; }
            set
            {
                if (_model != null) _model.Root.Changed -= ModelChanged;
                _model = value;
                _root = new TreeNodeAdv(this, value == null ? null : value.Root);
                SelectedNode = null;
                base.Nodes.Clear();
                CheckBoxes = _nodeControls.OfType<NodeCheckBox>().Any();
                if (value == null) return;
                value.Root.Changed += ModelChanged;
                Show(_root);
            }
        }

        public new TreeNodeAdv SelectedNode
        {
            get { return _selected; }
            set
            {
                if (value == _selected) return;
                _selected = value;
                TreeNode view = value == null ? null : value.View;
                if (base.SelectedNode != view) base.SelectedNode = view;
                if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Finds the view node for a model path, or null when the path is not in the tree.</summary>
        public TreeNodeAdv FindNode(TreePath path)
        {
            if (path == null) return null;
            TreeNodeAdv node = _root;
            foreach (object part in path.FullPath)
            {
                TreeNodeAdv next = null;
                foreach (TreeNodeAdv child in node.Children)
                    if (child.Tag == part) { next = child; break; }
                if (next == null) return null;
                node = next;
            }
            return node == _root ? null : node;
        }

        private void ModelChanged(Node node)
        {
            TreeNodeAdv adv = node == _model.Root ? _root : FindNode(_model.GetPath(node));
            if (adv != null) Show(adv);
        }

        /// <summary>
        /// Brings the WinForms node of a view node in line with its model node: text, tick and children (a
        /// new child is built with its own children). A folder not yet listed gets one empty child while
        /// collapsed so that it shows a +; an expanded node that gets children shows them.
        /// </summary>
        internal void Show(TreeNodeAdv adv)
        {
            Node n = (Node)adv.Tag;
            TreeNodeCollection shown = base.Nodes;
            if (adv != _root)
            {
                if (adv.View == null) adv.View = new TreeNode { Tag = adv };
                shown = adv.View.Nodes;
                adv.View.Text = n.Text;
                adv.View.ForeColor = n.CheckState == CheckState.Indeterminate ? SystemColors.GrayText : Color.Empty;
                if (adv.View.Checked != (n.CheckState != CheckState.Unchecked)) adv.View.Checked = !adv.View.Checked;
            }
            List<TreeNode> wanted = new List<TreeNode>();
            foreach (TreeNodeAdv child in adv.Children)
            {
                if (child.View == null) Show(child);
                wanted.Add(child.View);
            }
            if (wanted.Count == 0 && adv != _root && !n.IsLeaf && !adv.IsExpanded)
                wanted.Add(shown.Count == 1 && shown[0].Tag == null ? shown[0] : new TreeNode());
            HashSet<TreeNode> keep = new HashSet<TreeNode>(wanted);
            for (int i = shown.Count - 1; i >= 0; i--)
                if (!keep.Contains(shown[i])) shown.RemoveAt(i);
            for (int i = 0; i < wanted.Count; i++)
                if (i >= shown.Count || shown[i] != wanted[i]) shown.Insert(i, wanted[i]);
            if (adv != _root && adv.IsExpanded && !adv.View.IsExpanded && shown.Count > 0) adv.View.Expand();
        }

        /// <summary>The user's tick sets the model node's CheckState and raises CheckStateChanged; ticks set from the model (Action Unknown) raise nothing.</summary>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            TreeNodeAdv adv = e.Node.Tag as TreeNodeAdv;
            if (e.Action == TreeViewAction.Unknown || adv == null) return;
            Node n = (Node)adv.Tag;
            n.CheckState = e.Node.Checked ? CheckState.Checked : CheckState.Unchecked;
            foreach (NodeCheckBox box in _nodeControls.OfType<NodeCheckBox>()) box.RaiseCheckStateChanged(new TreePathEventArgs(_model.GetPath(n)));
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            TreeNodeAdv adv = e.Node.Tag as TreeNodeAdv;
            if (adv != null) adv.IsExpanded = true;
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            TreeNodeAdv adv = e.Node.Tag as TreeNodeAdv;
            if (adv != null) adv.IsExpanded = false;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            SelectedNode = e.Node == null ? null : e.Node.Tag as TreeNodeAdv;
        }

        internal void RaiseExpanding(TreeViewAdvEventArgs e) { if (Expanding != null) Expanding(this, e); }
        internal void RaiseExpanded(TreeViewAdvEventArgs e) { if (Expanded != null) Expanded(this, e); }
        internal void RaiseCollapsed(TreeViewAdvEventArgs e) { if (Collapsed != null) Collapsed(this, e); }
    }
}

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>A column of the tree bound to a property of the model node.</summary>
    public abstract class NodeControl
    {
        public string DataPropertyName { get; set; }
        public bool EditEnabled { get; set; }
    }

    public class NodeTextBox : NodeControl { }

    public class NodeCheckBox : NodeControl
    {
        public bool ThreeState { get; set; }
        public event EventHandler<TreePathEventArgs> CheckStateChanged;
        internal void RaiseCheckStateChanged(TreePathEventArgs e) { if (CheckStateChanged != null) CheckStateChanged(this, e); }
    }
}
