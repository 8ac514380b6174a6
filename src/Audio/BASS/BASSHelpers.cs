namespace Bribenia.Audio.BASS
{
    using System;
    using System.Runtime.InteropServices;

    public static class BASSHelpers
    {
        /// <summary>
        /// Every BASS library of version 2.4 answers with 0x0204 in its high word.
        /// </summary>
        const int BASS_VERSION = 0x0204;

        [DllImport("bass", EntryPoint = "BASS_ErrorGetCode")]
        static extern int BASS_ErrorGetCode();

        /// <summary>
        /// Prints a version word such as 0x02041100 as "BASS version 2.4.17.0".
        /// </summary>
        public static void PrintVersion(string library, int version)
        {
            Console.WriteLine("{0} version {1}.{2}.{3}.{4}", library,
                (version >> 24) & 0xFF, (version >> 16) & 0xFF, (version >> 8) & 0xFF, version & 0xFF);
        }

        public static bool CheckVersion(int version) => (version >> 16) == BASS_VERSION;

        /// <summary>
        /// Throws the exception of the error that the last BASS call on this thread left, if any.
        /// </summary>
        public static void ThrowOnError()
        {
            int errorCode = BASS_ErrorGetCode();
            if (errorCode != 0)
                throw BASSAudioException.Resolve(errorCode);
        }
    }
}
