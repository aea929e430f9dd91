namespace Hobbyist_Core
{
    /// <summary>
    /// The maker's web service, which answers the update check, the connection help page and
    /// problem reports. The app sets Url from its App.config at start.
    /// </summary>
    public static class WebService
    {
        public static string Url { get; set; }
    }
}
