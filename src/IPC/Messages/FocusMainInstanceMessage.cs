// ReSharper disable once CheckNamespace
namespace Bribenia.IPC.Messages {
    /// <summary>
    /// Carries no body; only the opcode is sent.
    /// </summary>
    [IpcOpcode( IpcOpcode.FocusMainInstance )]
    public sealed class FocusMainInstanceMessage : IpcMessage { }
} //Bribenia.IPC.Messages
