using System.Collections.Generic;
using System.Windows.Forms;

namespace Bribenia.Forms.Controls
{
    /// <summary>
    /// One entry of a TreeSelectionPanel; its children are read only when it is expanded.
    /// </summary>
    public interface ITreeSelectionItem
    {
        ITreeSelectionItem Parent { get; }
        string Name { get; }
        string Text { get; }
        bool HasChildren { get; }
        IEnumerable<ITreeSelectionItem> Children { get; }
        string ClipboardString { get; }
        TreeNode CreateNode();
    }
}
