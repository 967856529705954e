/*
 * Holds the status, IP address and country of a location lookup as plain strings.
 */
namespace Core
{
    public class GeoLocationInfo
    {
        public string StatusCode;
        public string StatusMessage;
        public string IpAddress;
        public string CountryCode;
        public string CountryName;
    }
}
