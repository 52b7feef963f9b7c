/*
 * Nested data classes for an IP lookup result. An address links to its network (CIDR, host range,
 * autonomous system) and to its geographic location. Text fields are nullable, but numeric fields
 * are not, so they read zero when unset.
 */
namespace DetectChangeIp
{
    public class IpInfo
    {
        public string? Ip { get; set; }
        public NetworkInfo? Network { get; set; }
        public LocationInfo? Location { get; set; }
    }

    public class NetworkInfo
    {
        public string? Cidr { get; set; }
        public HostsInfo? Hosts { get; set; }
        public AutonomousSystemInfo? Autonomous_System { get; set; }
    }

    public class HostsInfo
    {
        public string? Start { get; set; }
        public string? End { get; set; }
    }

    public class AutonomousSystemInfo
    {
        /// <summary>
        /// An ASN left unset stays 0 and cannot be told apart from a real zero.
        /// </summary>
        public int Asn { get; set; }
        public string? Name { get; set; }
        public string? Organization { get; set; }
        public string? Country { get; set; }
        public string? Rir { get; set; }
    }

    public class LocationInfo
    {
        public string? City { get; set; }
        public string? Country { get; set; }
        public string? Timezone { get; set; }
        /// <summary>
        /// Coordinates default to 0.0, so a missing location reads as 0,0 rather than null.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
