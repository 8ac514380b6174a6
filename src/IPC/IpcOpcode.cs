namespace Bribenia.IPC {
    /// <summary>
    /// Sent as two bytes ahead of each message.
    /// </summary>
    public enum IpcOpcode : ushort {
        None = 0,
        FocusMainInstance = 1,
        OpenFile = 2,
    } //IpcOpcode
} //Bribenia.IPC
