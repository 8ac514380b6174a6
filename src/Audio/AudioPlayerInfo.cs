/*
 * Describes an audio player by name and concrete type, lists those of its native libraries that
 * are missing from the runtime library directory, and creates player instances by reflection.
 */
namespace Bribenia.Audio
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public abstract class AudioPlayerInfo
    {
        public abstract string Name { get; }

        public abstract Type Type { get; }

        public virtual string[] Libraries => new string[0];

        public string[] MissingLibraries
        {
            get
            {
                var list = new List<string>();
                foreach (var i in Libraries)
                {
                    var f = NativeLibrary.FilePath(i);
                    // Each absent library is reported by the file name that NativeLibrary.FilePath
                    // gives, not by a full path.
                    if (!File.Exists(Path.Combine(RuntimeInfo.LibraryPath, f)))
                        list.Add(f);
                }
                return list.ToArray();
            }
        }

        protected AudioPlayerInfo()
        {
        }

        public virtual IAudioPlayer CreateInstance()
        {
            // Returns null when Type doesn't implement IAudioPlayer.
            return Activator.CreateInstance(Type) as IAudioPlayer;
        }
    }
}
