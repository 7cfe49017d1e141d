/*
 * Reaches the plug-in as the host does, composed by MEF from the built AmazonSMS.dll, and reads
 * what arrived back from moto_server at AWS_ENDPOINT_URL_SNS.
 */
using InventoryPlusPlugIn;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.ComponentModel.Composition.Hosting;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Xunit;

namespace AmazonSMS.Tests
{
    public class AmazonSMSTests : IDisposable
    {
        private readonly string _endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_SNS");
        /// <summary>
        /// The layout puts the level before a bar, so error entries begin with "Error|", which the
        /// assertions below match.
        /// </summary>
        private readonly MemoryTarget _log = new MemoryTarget { Layout = "${level}|${message}" };
        private readonly CompositionContainer _container;
        private readonly IVisualPlugin _plugin;

        public AmazonSMSTests()
        {
            var config = new LoggingConfiguration();
            // Replaces the global NLog configuration so every level the plug-in logs is captured
            // in memory for inspection.
            config.AddRuleForAllLevels(_log);
            LogManager.Configuration = config;
            // xUnit builds a new instance for each test, so this reset gives every test an empty
            // list of sent messages on the mock server.
            new WebClient().UploadString(_endpoint + "/moto-api/reset", "");
            _container = new CompositionContainer(new DirectoryCatalog(Path.GetDirectoryName(GetType().Assembly.Location)));
            // Single throws unless exactly one IVisualPlugin is exported from the test assembly's
            // directory.
            _plugin = _container.GetExportedValues<IVisualPlugin>().Single();
        }

        public void Dispose()
        {
            _container.Dispose();
        }

        private string[] SentSMS()
        {
            dynamic data = new JavaScriptSerializer().DeserializeObject(new WebClient().DownloadString(_endpoint + "/moto-api/data.json"));
            // Each recorded message becomes "phone|message", for example "+15551234567|hello";
            // Cast is needed because the dynamic concatenation yields objects.
            return ((object[])data["sns"]["SMS"]).Select(s => ((dynamic)s)["phone_number"] + "|" + ((dynamic)s)["message"]).Cast<string>().ToArray();
        }

        private void Send(string phone, string message)
        {
            // Passes the same ExpandoObject members, phone and message, that the example host
            // passes.
            dynamic param = new ExpandoObject();
            param.phone = phone;
            param.message = message;
            _plugin.Func(param);
        }

        [Fact]
        public void IsDiscoveredAsTheSMSPlugin()
        {
            Assert.Contains(PluginType.SMSPlugin, _plugin.Extention);
            Assert.Equal(3, _plugin.Permission);
        }

        [Fact]
        public void ReadsItsSettingsFromItsConfigFile()
        {
            Assert.Equal("+1", _plugin.param.CountryCodePrefix);
            Assert.Equal("InvPlus", _plugin.param.senderID);
            Assert.Equal("Transactional", _plugin.param.SMSType);
        }

        [Fact]
        public void FuncPrefixesOnlyNumbersWithoutCountryCode()
        {
            // A bare number gets the configured "+1" prefix, while numbers already starting with
            // "+" are sent unchanged.
            Send("5551234567", "hello");
            Send("+445551234", "hi");
            Send("+15557654321", "hey");
            Assert.Equal(new[] { "+15551234567|hello", "+445551234|hi", "+15557654321|hey" }, SentSMS());
        }

        [Fact]
        public void FuncWithNullSendsNothing()
        {
            // A null parameter must neither send anything nor log an error.
            _plugin.Func(null);
            Assert.Empty(SentSMS());
            Assert.DoesNotContain(_log.Logs, l => l.StartsWith("Error"));
        }

        [Fact]
        public void RefusedSendIsLoggedAsError()
        {
            // The mock server rejects "abc" as not E164; the plug-in must log that failure instead
            // of throwing it.
            Send("abc", "hello");
            Assert.Empty(SentSMS());
            Assert.Contains(_log.Logs, l => l.StartsWith("Error|") && l.Contains("E164"));
        }

        [Fact]
        public void GetSafeFilenameReplacesInvalidCharacters()
        {
            // Called through dynamic because the method is not on IVisualPlugin; the slash and the
            // NUL character each become an underscore.
            Assert.Equal("a_b_c", ((dynamic)_plugin).GetSafeFilename("a/b\0c"));
        }
    }
}
