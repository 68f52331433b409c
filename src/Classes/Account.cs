/*
 * One saved account: an M3U file or link, an Xtream server or a Stalker portal, with the HTTP
 * settings its requests go out with.
 */
namespace BelreRen.Classes
{
    public class Account
    {
        public string Name { get; set; }
        public string Logo { get; set; }
        public string Address { get; set; }
        public string Mac { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceID { get; set; }
        public string DeviceID2 { get; set; }
        public string Firmware { get; set; }
        public string StbModel { get; set; }
        public string TimeZone { get; set; }
        public string UserAgent { get; set; }
        public string PlayerUserAgent { get; set; }
        public string Headers { get; set; }
        public string Cookie { get; set; }
        public string HttpProxy { get; set; }
        public string RequestMethod { get; set; }
    }
}
