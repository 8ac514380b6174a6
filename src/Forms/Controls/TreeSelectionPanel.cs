using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Bribenia.Forms.Controls
{
    /// <summary>
    /// A tree of items read lazily from GetRootItems, with a row of buttons below it that act on
    /// the panel. Ctrl+C or a right click on an item copies its ClipboardString.
    /// </summary>
    public class TreeSelectionPanel : Control
    {
        private readonly TreeView Tree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
        private readonly FlowLayoutPanel Buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };

        public Func<IEnumerable<ITreeSelectionItem>> GetRootItems { get; set; }

        public ITreeSelectionItem SelectedItem => Tree.SelectedNode?.Tag as ITreeSelectionItem;

        public TreeSelectionPanel(Func<IEnumerable<ITreeSelectionItem>> getRootItems)
        {
            GetRootItems = getRootItems;
            Controls.Add(Tree);
            Controls.Add(Buttons);
            Tree.BeforeExpand += (s, e) => LoadChildren(e.Node);
            Tree.KeyDown += (s, e) =>
            {
                if (e.Control && e.KeyCode == Keys.C)
                    CopyToClipboard(SelectedItem);
            };
            Tree.NodeMouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    Tree.SelectedNode = e.Node;
                    CopyToClipboard(e.Node.Tag as ITreeSelectionItem);
                }
            };
            LoadNodes(Tree.Nodes, GetRootItems?.Invoke());
        }

        public void AddButton(string text, Image image, Action<TreeSelectionPanel> onClick)
        {
            var button = new Button()
            {
                Text = text,
                Image = image,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
                AutoSize = true,
            };
            button.Click += (s, e) => onClick(this);
            Buttons.Controls.Add(button);
        }

        /// <summary>
        /// Reads the tree again from GetRootItems. It hides Control.Refresh, which Windows Forms
        /// itself calls to repaint.
        /// </summary>
        public new void Refresh()
        {
            LoadNodes(Tree.Nodes, GetRootItems?.Invoke());
            base.Refresh();
        }

        private static void CopyToClipboard(ITreeSelectionItem item)
        {
            if (!string.IsNullOrEmpty(item?.ClipboardString))
                Clipboard.SetText(item.ClipboardString);
        }

        /// <summary>
        /// An item with children gets a placeholder child, replaced by the real ones when it is
        /// first expanded.
        /// </summary>
        private static void LoadNodes(TreeNodeCollection nodes, IEnumerable<ITreeSelectionItem> items)
        {
            nodes.Clear();
            if (items == null)
                return;
            foreach (var item in items)
            {
                TreeNode node = item.CreateNode();
                node.Text = item.Text;
                node.Tag = item;
                if (item.HasChildren)
                    node.Nodes.Add(new TreeNode());
                nodes.Add(node);
            }
        }

        private static void LoadChildren(TreeNode node)
        {
            if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null)
                LoadNodes(node.Nodes, (node.Tag as ITreeSelectionItem)?.Children);
        }
    }
}
