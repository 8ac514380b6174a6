/*
 * Chooses what MoveNext does when a track ends by itself.
 */
namespace Bribenia.Audio
{
    public enum PlaybackLoop
    {
        No,
        Single,
        All,
    }
}
