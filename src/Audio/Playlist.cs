/*
 * Wraps a list of playlist items behind IList and builds it from file paths, skipping paths that
 * don't exist when it is built. A settable IsReadOnly flag turns Add, Insert, Remove, RemoveAt and
 * Clear into silent no-ops rather than errors. Reads, enumeration and copying go straight to the
 * inner list.
 */
namespace Bribenia.Audio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    public class Playlist : IList<PlaylistItem>
    {
        public int Count => List.Count;

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Count, the indexer and enumeration all read this list directly.
        /// </summary>
        List<PlaylistItem> List { get; } = new List<PlaylistItem>();

        public Playlist()
        {
        }

        public Playlist(string[] list)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            // Existence is checked only here, so a file deleted later stays in the list. For
            // example, {"a.mp3", "missing.mp3"} yields one item if only a.mp3 exists.
            foreach (var item in list)
            {
                if (!File.Exists(item))
                    continue;

                List.Add(new PlaylistItem(item));
            }
        }

        /// <summary>
        /// Uses the same filtering as the array overload, for any sequence of paths.
        /// </summary>
        public Playlist(IEnumerable<string> list)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            foreach (var item in list)
            {
                if (!File.Exists(item))
                    continue;

                List.Add(new PlaylistItem(item));
            }
        }

        #region IList<T> Implementation

        public PlaylistItem this[int index]
        {
            get { return List[index]; }
            set { List[index] = value; }
        }

        public int IndexOf(PlaylistItem item)
        {
            return List.IndexOf(item);
        }

        public bool Contains(PlaylistItem item)
        {
            return List.Contains(item);
        }

        public void Add(PlaylistItem item)
        {
            // A read-only playlist drops the item without any error.
            if (IsReadOnly)
                return;
            List.Add(item);
        }

        public void Insert(int index, PlaylistItem item)
        {
            if (IsReadOnly)
                return;
            List.Insert(index, item);
        }

        public bool Remove(PlaylistItem item)
        {
            // Returns false while read-only, so a caller can't tell that apart from an item that
            // isn't in the list.
            return !IsReadOnly && List.Remove(item);
        }

        public void RemoveAt(int index)
        {
            if (IsReadOnly)
                return;
            List.RemoveAt(index);
        }

        public void Clear()
        {
            if (IsReadOnly)
                return;
            List.Clear();
        }

        public void CopyTo(PlaylistItem[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        #endregion

        #region IEnumerable<T> Implementation

        public IEnumerator<PlaylistItem> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
