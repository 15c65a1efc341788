/*
 * Resolves host names to one address each and caches the answer per host, ignoring case. Resolve
 * answers from the cache when it can and otherwise calls DoResolve without holding the lock.
 * IpChanged resolves a cached host again, stores the new answer and reports whether it differs.
 * Hosts never resolved, or failing to resolve now, report false and keep their old entry.
 * DoResolve returns literal addresses as they are, prefers the first IPv4 address DNS returns, and
 * turns lookup failures into PlasticDnsSocketException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace PlasticPipe.Client
{
    /// <summary>
    /// Resolves host names to an IPv4 address (or the first one given) and keeps the last answer
    /// for each host, so a later call can tell whether the host moved.
    /// </summary>
    public class DnsResolveNameToIp
    {
        public IPAddress Resolve(string host)
        {
            IPAddress result;

            lock (mResolved)
            {
                // Entries never expire here; only IpChanged replaces them.
                if (mResolved.TryGetValue(host, out result))
                    return result;
            }

            result = DoResolve(host);

            lock (mResolved)
                mResolved[host] = result;

            return result;
        }

        /// <summary>
        /// Resolves the host again; true when the address differs from the one kept.
        /// </summary>
        public bool IpChanged(string host)
        {
            IPAddress previous;
            lock (mResolved)
            {
                if (!mResolved.TryGetValue(host, out previous))
                    return false;
            }

            IPAddress current;
            try
            {
                current = DoResolve(host);
            }
            catch (PlasticDnsSocketException)
            {
                // A failed lookup counts as no change, and the previous address stays cached.
                return false;
            }

            lock (mResolved)
                mResolved[host] = current;

            return !current.Equals(previous);
        }

        static IPAddress DoResolve(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return address;

            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (SocketException e)
            {
                throw new PlasticDnsSocketException(host, e);
            }

            // An empty answer is reported like an unknown host.
            if (addresses.Length == 0)
                throw new PlasticDnsSocketException(host, null);

            foreach (IPAddress candidate in addresses)
            {
                if (candidate.AddressFamily == AddressFamily.InterNetwork)
                    return candidate;
            }

            // When DNS returns only IPv6 addresses, the first one is used.
            return addresses[0];
        }

        public class PlasticDnsSocketException : SocketException
        {
            /// <summary>
            /// The error code comes from the inner SocketException, or is HostNotFound when there
            /// is none. The message is replaced with one that names the host.
            /// </summary>
            public PlasticDnsSocketException(string host, SocketException inner)
                : base(inner == null ? (int)SocketError.HostNotFound : inner.ErrorCode)
            {
                mMessage = string.Format("Can't resolve the host '{0}'", host);
            }

            public override string Message
            {
                get { return mMessage; }
            }

            readonly string mMessage;
        }

        readonly Dictionary<string, IPAddress> mResolved =
            new Dictionary<string, IPAddress>(StringComparer.OrdinalIgnoreCase);
    }
}
