using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using StoreFront;
using Thinshell_Three.Citrix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shell's StoreFront client against the StoreFront stand-in. Its sign-in worker (bg_DoWork) asks for
    /// credentials in a WPF window on failure, so the steps it runs are taken here in its order.
    /// </summary>
    public class CitrixTests
    {
        static StoreFrontServer Store(bool gateway)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Ann, Secret1 and corp match the profile the Connector builds, and the two resources
            // come back in this order. gateway=yes or no is the only difference between the two
            // theory runs.
            return new StoreFrontServer(StoreDescription.Parse(new[] { "user=ann", "password=Secret1", "domain=corp", "gateway=" + (gateway ? "yes" : "no"),
                "resource=Mail & Calendar", "resource=Office Desktop|Desktop" }), port);
        }

        /// <summary>
        /// The connector of a profile as the admin saves it: the password encrypted, the gateway titles the shell
        /// holds, logging at its most detailed.
        /// </summary>
        class Connector
        {
            readonly Type type = typeof(CitrixProfile).Assembly.GetType("Thinshell_Three.Citrix.CitrixStoreFrontConnector");
            readonly object instance;

            public Connector(StoreFrontServer server, string password)
            {
                string encrypted = (string)ShellSettingsTests.CallInternal("CynoTecVMware.ThinShellAES", new object[0], "Encrypt", password);
                CitrixProfile profile = new CitrixProfile(3, "store", server.StoreUrl, "ann", encrypted, "corp", "StoreFront", false, true, 0, 30, 0, false, new List<CitrixResource>());
                profile.netScalerTitles = new List<string> { "Citrix Access Gateway", "NetScaler Gateway" };
                instance = Activator.CreateInstance(type, profile);
            }

            public object Call(string method, params object[] args)
            {
                // GetMethod by name alone gives null for a renamed method, so Invoke then fails
                // with a NullReferenceException. An overloaded name throws
                // AmbiguousMatchException. Exceptions from the method itself arrive wrapped in
                // TargetInvocationException.
                return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(instance, args);
            }

            public static WebEncode Code(object response)
            {
                return (WebEncode)response.GetType().GetProperty("webCode").GetValue(response);
            }

            public WebEncode SignIn()
            {
                return Code(Call("GetAuthentication", "/Citrix/Roaming/accounts", "GET", xmlEncode.Credentials));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Resources_come_with_titles_and_icons_and_launch_with_their_ICA_file(bool gateway)
        {
            using (Sandbox box = new Sandbox())
            using (StoreFrontServer server = Store(gateway))
            {
                Connector connector = new Connector(server, "Secret1");

                // The calls run in bg_DoWork's order, and the listing reply is handed to
                // ParseResources as bg_DoWork would hand it.
                Assert.Equal(WebEncode.SUCCESS, connector.SignIn());
                connector.Call("GetEndPoints");
                object listing = connector.Call("GetResourceAuthentication");
                Assert.Equal(WebEncode.SUCCESS, Connector.Code(listing));
                connector.Call("ParseResources", listing.GetType().GetProperty("responseXML").GetValue(listing));
                connector.Call("CheckResourcesICA");
                connector.Call("GetResources");

                List<CitrixResource> resources = (List<CitrixResource>)connector.Call("GetResourcesList");
                Assert.Equal(new[] { "Mail & Calendar", "Office Desktop" }, resources.Select(r => r.id));
                // Every icon starts with the PNG signature 0x89 'P' 'N' 'G', so image bytes
                // arrived rather than text.
                Assert.All(resources, r => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, r.imageData.Take(4)));
                connector.Call("GetICA", resources[0]);
                Assert.Contains("InitialProgram=#Mail & Calendar", resources[0].icaData);
                Assert.DoesNotContain("ConnectionBar", resources[0].icaData);

                // Tokens and the launch file stay out of the log.
                string log = Log(box);
                // This proves replies reach the log at all, so the two checks below cannot pass on
                // an empty log.
                Assert.Contains("Private reply", log);
                Assert.DoesNotContain("<token>", log);
                Assert.DoesNotContain("InitialProgram", log);
            }
        }

        static string Log(Sandbox box)
        {
            // Directory.GetFiles throws if no log folder was created, so a run that logged nothing
            // fails here.
            return string.Concat(Directory.GetFiles(box.Temp + "ZalbeVioLogs", "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void A_wrong_password_or_an_unreachable_store_fails_the_sign_in_and_the_password_stays_out_of_the_log()
        {
            using (Sandbox box = new Sandbox())
            {
                using (StoreFrontServer server = Store(false))
                {
                    Assert.Equal(WebEncode.NoAuthToken, new Connector(server, "Wrong1").SignIn());
                }

                string log = Log(box);
                // The request is logged with its password field empty: nothing stands between '='
                // and the next '&'.
                Assert.Contains("password=&", log);
                Assert.DoesNotContain("Wrong1", log);

                // The store is gone now: its refused connection is no success.
                StoreFrontServer closed = Store(false);
                // Disposing before use makes the sign-in meet a refused connection at the store's
                // address.
                closed.Dispose();
                Assert.NotEqual(WebEncode.SUCCESS, new Connector(closed, "Secret1").SignIn());
            }
        }
    }
}
