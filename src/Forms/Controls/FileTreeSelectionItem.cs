/*
 * Builds a lazily expanded tree of filesystem entries for a tree selection control. FromPath lists
 * one directory level as items, and each directory item lists its own level only when Children is
 * read. The root's extension filter passes down through each parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Bribenia.Forms.Controls
{
    public class FileTreeSelectionItem : ITreeSelectionItem
    {
        /// <summary>
        /// With no extensions given, exts is an empty array rather than null, so no files match and
        /// only directories are returned.
        /// </summary>
        public static IEnumerable<ITreeSelectionItem> FromPath(string path, params string[] exts)
        {
            return FromPath(path, null, exts);
        }
        private static IEnumerable<ITreeSelectionItem> FromPath(string path, ITreeSelectionItem parent = null, string[] exts = null)
        {
            List<ITreeSelectionItem> items = new List<ITreeSelectionItem>();
            // Leaf items reach here through Children, so a file or missing path gives an empty
            // list.
            if (!Directory.Exists(path))
                return items;
            List<string> dirs = new List<string>();
            List<string> files = new List<string>();
            // Listing errors are swallowed, keeping whatever was collected, so an unreadable
            // folder shows as empty or partial.
            try
            {
                foreach (string dir in Directory.GetDirectories(path))
                    if (!Path.GetFileName(dir).StartsWith("."))
                        dirs.Add(dir);
                string[] fls = Directory.GetFiles(path);
                if (exts == null)
                    files.AddRange(fls);
                else
                {
                    foreach (string file in fls)
                    {
                        // "Photo.JPG" gives "jpg", so filter entries must be lowercase without the
                        // dot.
                        string ext = Path.GetExtension(file).ToLowerInvariant().Trim(new char[] { '.' });
                        if (Array.IndexOf(exts, ext) >= 0)
                            files.Add(file);
                    }
                }
            }
            catch
            {
            }
            // Directories come before files, each group sorted by full path.
            dirs.Sort();
            dirs.ForEach(p => items.Add(new FileTreeSelectionItem(p, parent, exts)));
            files.Sort();
            files.ForEach(p => items.Add(new FileTreeSelectionItem(p, parent, exts)));
            return items;
        }
        public FileTreeSelectionItem(string path, ITreeSelectionItem parent = null, string[] exts = null)
        {
            this.Name = path;
            this.Parent = parent;
            // A file-tree parent's filter overrides the exts argument.
            if (parent != null && parent is FileTreeSelectionItem)
                this.Extensions = (parent as FileTreeSelectionItem).Extensions;
            else
                this.Extensions = exts;
        }
        private string[] Extensions { get; }
        public ITreeSelectionItem Parent { get; private set; }
        public string Name { get; }
        public string Text
        {
            get
            {
                if (!HasChildren)
                    return Path.GetFileNameWithoutExtension(Name);
                else
                    return Path.GetFileName(Name);
            }
        }
        /// <summary>
        /// Checked on disk at each read.
        /// </summary>
        public bool HasChildren { get { return Directory.Exists(Name); } }
        public IEnumerable<ITreeSelectionItem> Children
        {
            get
            {
                // Re-reads the directory on every access.
                return FromPath(Name, this, Extensions);
            }
        }
        public string ClipboardString { get { return Name; } }
        public TreeNode CreateNode() { return new TreeNode(); }
    }
}
