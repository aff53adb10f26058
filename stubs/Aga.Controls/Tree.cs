// Stand-in for the third-party WinForms tree control library Aga.Controls (TreeViewAdv): the model
// (TreeModel, Node, TreePath), the view (TreeViewAdv, TreeNodeAdv) and its events, with only the
// members RSyncTray's code and XAML use. The view keeps its nodes in step with the model; it draws
// nothing beyond what the base Control gives.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    /// <summary>A model node; Path, Size and DateModified carry the listing data the tray keeps with it.</summary>
    public class Node
    {
        private readonly Collection<Node> _nodes;

        public Node() : this(string.Empty) { }

        public Node(string text)
        {
            Text = text;
            _nodes = new NodeCollection(this);
        }

        public string Text { get; set; }
        public CheckState CheckState { get; set; }
        public bool IsLeaf { get; set; }
        public string Path { get; set; }
        public string Size { get; set; }
        public string DateModified { get; set; }
        public Node Parent { get; internal set; }
        public Collection<Node> Nodes { get { return _nodes; } }

        public override string ToString() { return Text; }

        /// <summary>Keeps each child's Parent pointing at the node that holds it.</summary>
        private class NodeCollection : Collection<Node>
        {
            private readonly Node _owner;
            public NodeCollection(Node owner) { _owner = owner; }
            protected override void InsertItem(int index, Node item) { item.Parent = _owner; base.InsertItem(index, item); }
            protected override void SetItem(int index, Node item) { this[index].Parent = null; item.Parent = _owner; base.SetItem(index, item); }
            protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); }
            protected override void ClearItems() { foreach (Node n in this) n.Parent = null; base.ClearItems(); }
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

    /// <summary>A view node; Tag is the model Node it shows. Its children follow the model node's children.</summary>
    public class TreeNodeAdv
    {
        private readonly TreeViewAdv _tree;
        private readonly List<TreeNodeAdv> _children = new List<TreeNodeAdv>();
        private bool _expanded;

        internal TreeNodeAdv(TreeViewAdv tree, Node tag)
        {
            _tree = tree;
            Tag = tag;
        }

        public object Tag { get; private set; }
        private bool IsLeaf { get { Node n = Tag as Node; return n != null && n.IsLeaf; } }

        public ReadOnlyCollection<TreeNodeAdv> Children
        {
            get
            {
                Node n = Tag as Node;
                List<TreeNodeAdv> old = new List<TreeNodeAdv>(_children);
                _children.Clear();
                if (n != null)
                    foreach (Node child in n.Nodes)
                        _children.Add(old.Find(c => c.Tag == child) ?? new TreeNodeAdv(_tree, child));
                return _children.AsReadOnly();
            }
        }

        /// <summary>Expanding raises Expanding before and Expanded after the change; collapsing raises Collapsed after it.</summary>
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
            }
        }
    }

    public class TreeViewAdv : Control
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

        /// <summary>Setting a model starts a fresh view over it with nothing selected.</summary>
        public TreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _root = new TreeNodeAdv(this, value == null ? null : value.Root);
                SelectedNode = null;
            }
        }

        public TreeNodeAdv SelectedNode
        {
            get { return _selected; }
            set
            {
                if (value == _selected) return;
                _selected = value;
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
    }
}
