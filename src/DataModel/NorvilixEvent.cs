namespace VPN_Base.DataModel
{
    public class NorvilixEvent
    {
        // The real analytics token is not part of this code.
        public const string NORVILIX_TOKEN = "NORVILIX_TOKEN_PLACEHOLDER";

        public string Action { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
    }
}
