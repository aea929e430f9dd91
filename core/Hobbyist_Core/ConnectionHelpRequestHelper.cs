/*
 * Builds the web service's connection help address, escaping the app name so a space becomes %20.
 */
using System;

namespace Hobbyist_Core
{
    public static class ConnectionHelpRequestHelper
    {
        public static string ConnectionHelpString(string appName, int port)
        {
            return WebService.Url + "connectionhelp?app=" + Uri.EscapeDataString(appName) + "&port=" + port;
        }
    }
}
