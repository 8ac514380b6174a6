/*
 * Base for messages passed between processes, with empty Read and Write so a message without
 * payload needs no overrides. A message's opcode comes from the IpcOpcodeAttribute on its class.
 * GetObject goes the other way, scanning this assembly's subclasses for the one carrying an opcode
 * and creating it through its parameterless constructor, ready for Read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Bribenia.IPC {
    public abstract class IpcMessage {
        public IpcMessage() { }

        public virtual void Read( Stream source ) { }
        public virtual void Write( Stream destination ) { }

        public IpcOpcode GetOpcode() {
            Attribute[] attributes = GetType().GetCustomAttributes( false ).Cast<Attribute>().ToArray();

            foreach ( Attribute attribute in attributes )
                if ( attribute is IpcOpcodeAttribute att )
                    return att.Opcode;

            // A class without the attribute reports IpcOpcode.None.
            return IpcOpcode.None;
        }

        public static IpcMessage GetObject( IpcOpcode opcode ) {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();

            foreach ( Type type in types ) {
                // Has to derive from IpcMessage for now.
                if ( !type.IsSubclassOf( typeof( IpcMessage ) ) )
                    continue;

                Attribute[] attributes =
                    type.GetCustomAttributes( false )
                        .Cast<Attribute>()
                        .ToArray();

                foreach ( Attribute attribute in attributes )
                    if ( attribute is IpcOpcodeAttribute att && att.Opcode == opcode )
                        return Activator.CreateInstance( type ) as IpcMessage;
            }

            // Null when no subclass carries the opcode; the server then drops that connection's
            // message.
            return null;
        }
    }
} //Bribenia.IPC
