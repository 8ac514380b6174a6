/*
 * Marks a message class with the opcode IpcMessage uses to send it and to create it on receipt.
 */
using System;

namespace Bribenia.IPC {
    public sealed class IpcOpcodeAttribute : Attribute {
        public IpcOpcode Opcode { get; }
        public IpcOpcodeAttribute( IpcOpcode opcode ) => Opcode = opcode;
    } //IpcOpcodeAttribute
} //Bribenia.IPC
