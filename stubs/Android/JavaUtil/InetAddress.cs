// A plain stand-in of the Android platform for running the app on .NET: java.net.InetAddress, which
// really resolves names through System.Net.Dns, and UnknownHostException, thrown when a name does
// not resolve (here only the loopback names resolve: "localhost", "127.0.0.1").
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        private readonly IPAddress _address;
        private readonly string _hostName;

        private InetAddress(string hostName, IPAddress address)
        {
            _hostName = hostName;
            _address = address;
        }

        /// <summary>Resolves a host name (or takes an address literal as it is); null or empty gives
        /// the loopback address. Throws UnknownHostException when the name does not resolve.</summary>
        public static InetAddress GetByName(string host)
        {
            if (string.IsNullOrEmpty(host))
                return new InetAddress("localhost", IPAddress.Loopback);
            var literal = host.StartsWith("[") && host.EndsWith("]") ? host.Substring(1, host.Length - 2) : host;
            if (IPAddress.TryParse(literal, out var parsed))
                return new InetAddress(null, parsed);
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (SocketException e)
            {
                throw new UnknownHostException("Unable to resolve host \"" + host + "\": " + e.Message);
            }
            catch (System.ArgumentException e)
            {
                throw new UnknownHostException("Unable to resolve host \"" + host + "\": " + e.Message);
            }
            var first = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            if (first == null)
                throw new UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
            return new InetAddress(host, first);
        }

        /// <summary>The address as text ("127.0.0.1").</summary>
        public string HostAddress => _address.ToString();

        /// <summary>The name it was resolved from, or the address text for a literal.</summary>
        public string HostName => _hostName ?? HostAddress;

        /// <summary>Java's form: "localhost/127.0.0.1", or "/127.0.0.1" for a literal.</summary>
        public override string ToString() => (_hostName ?? string.Empty) + "/" + HostAddress;

        public override bool Equals(object obj) => obj is InetAddress other && other._address.Equals(_address);

        public override int GetHashCode() => _address.GetHashCode();
    }

    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException() { }
        public UnknownHostException(string message) : base(message) { }
    }
}
