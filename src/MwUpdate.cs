using System;
using System.Net.Sockets;
using System.Text;
using Bribenia.DNS;

namespace Bribenia {
    /// <summary>
    /// The newest version is published as the text of a DNS TXT record.
    /// </summary>
    public static class MwUpdate {
        public const string UPDATE_RECORD = "latest.update.bribenia.example";

        /// <summary>
        /// The DNS server to ask (setting "Bribenia:UpdateDnsServer"); null asks one of the
        /// system's.
        /// </summary>
        public static string DnsServer { get; set; }

        /// <returns>False when the record could not be had or holds no version.</returns>
        public static bool TryGetUpdateInfo(out MwUpdateInfo updateInfo) {
            updateInfo = null;
            try {
                using (var client = DnsServer == null ? new DNSClient() : new DNSClient(DnsServer)) {
                    foreach (DNSAnswer answer in client.QueryRecords(DNSRecordType.TXT, UPDATE_RECORD).Answers) {
                        // TXT data is a length byte followed by that many characters.
                        if (answer.Type != DNSRecordType.TXT || answer.DataLength < 1 || answer.Data[0] >= answer.DataLength)
                            continue;
                        if (Version.TryParse(Encoding.ASCII.GetString(answer.Data, 1, answer.Data[0]).Trim(), out Version version)) {
                            updateInfo = new MwUpdateInfo(version);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is DNSClientException) {
            }
            return false;
        }
    }

    public class MwUpdateInfo {
        public Version Version { get; }

        public MwUpdateInfo(Version version) => Version = version;
    }

    public static class MwVersion {
        /// <summary>
        /// "1.2.0", or "Bribenia 1.2.0" with the name; the revision is left out.
        /// </summary>
        public static string GetString(Version version, bool withName) {
            string text = version.ToString(version.Build < 0 ? 2 : 3);
            return withName ? "Bribenia " + text : text;
        }
    }
}
