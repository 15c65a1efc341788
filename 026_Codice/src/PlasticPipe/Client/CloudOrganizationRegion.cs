namespace PlasticPipe.Client
{
    /// <summary>
    /// Where a cloud organization is served from, as the web api answers it: the server to
    /// connect to, its web server, whether its data is encrypted, or the error that prevented
    /// resolving it.
    /// </summary>
    public class CloudOrganizationRegion
    {
        public string OrganizationName;
        public string Server;
        public string WebServer;
        public bool IsEncrypted;
        public RegionError Error;

        public class RegionError
        {
            public string Message;
        }
    }
}
