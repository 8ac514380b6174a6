/*
 * Wraps one required playlist file path that can't change after construction.
 */
namespace Bribenia.Audio
{
    using System;

    public class PlaylistItem
    {
        public string FileName { get; private set; }

        public PlaylistItem(string fileName)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
        }
    }
}
