using System;

namespace Bribenia {
    /// <summary>
    /// One shared random source; Random is not thread-safe, so every call locks it.
    /// </summary>
    public static class RNG {
        private static readonly Random Random = new Random();

        public static int Next(int maxValue) {
            lock (Random)
                return Random.Next(maxValue);
        }

        public static void NextBytes(byte[] buffer) {
            lock (Random)
                Random.NextBytes(buffer);
        }
    }
}
