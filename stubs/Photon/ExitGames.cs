// Stand-in for Photon's ExitGames.Client.Photon basics: Hashtable, ConnectionProtocol, DebugLevel, OperationResponse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>The value for key, or null when absent.</summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }

        // Merges props in as Photon does: a null value removes the key.
        internal void Merge(Hashtable props)
        {
            foreach (var p in props)
            {
                if (p.Value == null)
                {
                    Remove(p.Key);
                }
                else
                {
                    base[p.Key] = p.Value;
                }
            }
        }

        /// <summary>The entries as text.</summary>
        public override string ToString() => Fmt.Of(this);
    }

    /// <summary>The transport protocol (nothing goes over a wire here).</summary>
    public enum ConnectionProtocol
    {
        /// <summary>UDP.</summary>
        Udp = 0
    }

    /// <summary>Log levels of Photon's DebugReturn.</summary>
    public enum DebugLevel
    {
        /// <summary>Nothing.</summary>
        OFF = 0,
        /// <summary>Errors.</summary>
        ERROR = 1,
        /// <summary>Warnings.</summary>
        WARNING = 2,
        /// <summary>Information.</summary>
        INFO = 3
    }

    /// <summary>The server's answer to an operation (used for WebRPC replies).</summary>
    public class OperationResponse
    {
        /// <summary>The operation's code.</summary>
        public byte OperationCode;
        /// <summary>0 for success, else an ErrorCode.</summary>
        public short ReturnCode;
        /// <summary>The error text, if any.</summary>
        public string DebugMessage;
        /// <summary>The reply's values by parameter code.</summary>
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        /// <summary>A parameter's value, or null.</summary>
        public object this[byte parameterCode]
        {
            get => Parameters.TryGetValue(parameterCode, out var v) ? v : null;
            set => Parameters[parameterCode] = value;
        }

        /// <summary>Everything in the response as text.</summary>
        public string ToStringFull() => $"OperationResponse {OperationCode}: ReturnCode: {ReturnCode} ({DebugMessage}). Parameters: {Fmt.Of(Parameters)}";
    }

    // Plain text of Photon values, for logs and the `rpc:` lines.
    internal static class Fmt
    {
        internal static string Of(object o) => o switch
        {
            null => "null",
            string s => s,
            byte[] b => $"byte[{b.Length}]",
            IDictionary d => "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => Of(k) + "=" + Of(d[k]))) + "}",
            IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Of)) + "]",
            IConvertible c => Convert.ToString(c, CultureInfo.InvariantCulture),
            _ => o.ToString()
        };
    }
}
