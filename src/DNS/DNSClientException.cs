using System;

// ReSharper disable once CheckNamespace
namespace Bribenia.DNS {
    /// <summary>
    /// Carries only a message; no inner exception is kept.
    /// </summary>
    public class DNSClientException : Exception {
        public DNSClientException( string message ) : base( message ) { }
    } //DNSClientException
} //Bribenia.DNS
