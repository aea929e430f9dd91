/*
 * Tests mDNS browsing against a local advertiser, the connection help URL, and a problem report
 * posted to an HttpListener on a free loopback port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Hobbyist_Core;
using Makaretu.Dns;
using Off_Helper_Core;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void BrowseFindsAnAdvertisedInstanceAndReportsFalseForATypeNobodyAdvertises()
    {
        using (var advertiser = new ServiceDiscovery())
        {
            advertiser.Advertise(new ServiceProfile("test-helper", "_hs-off._tcp", 8765));

            // The shared instance keeps the flag between browse cycles, so it is reset first.
            BonjourService.Instance.BrowseSuccess = false;
            // An empty responder path fails File.Exists, so no responder process is started.
            BonjourService.Instance.Browse("_hs-off._tcp", "");
            Assert.True(SpinWait.SpinUntil(() => BonjourService.Instance.BrowseSuccess, 10000));

            BonjourService.Instance.Browse("_nobody-here._tcp", "");
            // A new browse leaves the flag as the last cycle set it; it turns false only once the
            // 3000 ms window passes unanswered.
            Assert.True(BonjourService.Instance.BrowseSuccess);
            Assert.True(SpinWait.SpinUntil(() => !BonjourService.Instance.BrowseSuccess, 10000));
            BonjourService.Instance.StopBrowse();
        }
    }

    [Fact]
    public void ConnectionHelpUrlCarriesAppAndPort()
    {
        // Only formatted here, never contacted.
        WebService.Url = "http://127.0.0.1:9/";
        Assert.Equal("http://127.0.0.1:9/connectionhelp?app=off%20Remote&port=4321",
            ConnectionHelpRequestHelper.ConnectionHelpString("off Remote", 4321));
    }

    [Fact]
    public async Task ProblemReportIsPostedWithDescriptionAppVersionAndLog()
    {
        var port = FreePort();
        WebService.Url = "http://127.0.0.1:" + port + "/";
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(WebService.Url);
            listener.Start();
            ProblemReportContents.Instance.SetAppSpecificData("Off Remote Helper", "1.2.3", "a log line");
            // Send blocks on .Result, so it runs on another task while the test answers the
            // request.
            var sent = Task.Run(() => ProblemReportContents.Instance.Send("it broke"));

            var context = await listener.GetContextAsync();
            var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            // Closing the response sends the default 200 status, which makes Send return true.
            context.Response.Close();

            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/report", context.Request.Url.AbsolutePath);
            foreach (var part in new[] { "it broke", "Off Remote Helper", "1.2.3", "a log line" })
            {
                Assert.Contains(part, body);
            }
            Assert.True(await sent);
        }
    }

    /// <summary>
    /// Binding to port 0 makes the system choose a free port, which is read back and released for
    /// the HttpListener.
    /// </summary>
    static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }
}
