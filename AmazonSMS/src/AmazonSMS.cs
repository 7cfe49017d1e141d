/*
 * Sends text messages through Amazon SNS as a plugin discovered by MEF composition. The
 * constructor reads credentials, a country prefix, a sender ID and a message type from the
 * appSettings of the config file beside this assembly. It stores them first on the dynamic param
 * object and then copies them into string properties. Func takes a dynamic argument with phone and
 * message members, prefixes the phone number when needed, and passes both to SendSMS, which builds
 * and publishes an SNS request. Exceptions raised inside the constructor, Func or SendSMS are
 * logged instead of reaching the caller.
 */
using Amazon;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using InventoryPlusPlugIn;
using NLog;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.ComponentModel.Composition;
using System.Dynamic;

namespace AmazonSMS
{
    /// <summary>
    /// The Export attribute lets MEF composition discover this class as an IVisualPlugin.
    /// </summary>
    [Export(typeof(IVisualPlugin))]
    public class AmazonSMS : INotifyPropertyChanged, IVisualPlugin, IDisposable
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value) _Name = value;
            }
        }
        private string _Connection;
        public string Connection
        {
            get { return _Connection; }
            set
            {
                if (_Connection != value) _Connection = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private string _ImagePath;
        public string ImagePath
        {
            get { return _ImagePath; }
            set
            {
                if (_ImagePath != value) _ImagePath = value;
            }
        }
        public byte[] image
        {
            get
            {
                return null;
            }
        }
        public List<PluginType> Extention
        {
            get
            {
                // A new list is built on each get, holding only SMSPlugin.
                return new List<PluginType>() {
                    PluginType.SMSPlugin
                };
            }
        }

        private dynamic _param;
        public dynamic param
        {
            get { return _param; }
            set { _param = value; }
        }
        public string awsAccessKey { get; set; }
        public string awsSecretAccessKey { get; set; }
        public string CountryCodePrefix { get; set; }
        public string senderID { get; set; }

        public string SMSType { get; set; }
        public int Permission
        {
            get
            {
                return 3;
            }
        }
        private Logger _logger = LogManager.GetCurrentClassLogger();
        public AmazonSMS()
        {
            try
            {

                // Passing the assembly location makes OpenExeConfiguration open the "<assembly
                // path>.config" file beside the plugin DLL, not the host application's config.
                Configuration config = ConfigurationManager.OpenExeConfiguration(this.GetType().Assembly.Location);
                param = new ExpandoObject();
                param.awsAccessKey = GetAppSetting(config, "awsAccessKey");
                param.awsSecretAccessKey = GetAppSetting(config, "awsSecretAccessKey");
                param.CountryCodePrefix = GetAppSetting(config, "CountryCodePrefix");
                param.senderID = GetAppSetting(config, "senderID");
                param.SMSType = GetAppSetting(config, "SMSType");

                // GetAppSetting returns empty strings for missing keys, so these properties stay
                // null only when the config cannot be opened and the catch below runs.
                awsAccessKey = Convert.ToString(param.awsAccessKey);
                awsSecretAccessKey = Convert.ToString(param.awsSecretAccessKey);
                CountryCodePrefix = Convert.ToString(param.CountryCodePrefix);
                senderID = Convert.ToString(param.senderID);
                SMSType = Convert.ToString(param.SMSType);
                _logger.Debug("AmazonSMS(): Loaded all param completed successfuly ");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void Proc()
        {
        }

        public object GetView()
        {
            return null;
        }

        public object GetView(dynamic paramIn)
        {
            return null;
        }

        public string GetSafeFilename(string filename)
        {

            // Each invalid filename character is a split point, so "a:b?c" becomes "a_b_c" and
            // "a::b" becomes "a__b", because the empty piece between the two colons is kept.
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));

        }
        public void Func(dynamic parm)
        {

            try
            {

                // A null argument returns quietly without sending anything.
                if (parm == null)
                {
                    return;
                }
                string message = "";

                string Phone = "";

                // A blank or missing phone leaves Phone empty, and SendSMS is still called with
                // it.
                if (!string.IsNullOrWhiteSpace(parm.phone))
                {
                    Phone = parm.phone;

                    // With CountryCodePrefix "+1", "5551234567" becomes "+15551234567", while
                    // "+445551234" is left as is. An empty prefix matches StartsWith, so nothing
                    // is prepended.
                    if (!Phone.StartsWith("+") && !Phone.StartsWith(CountryCodePrefix))
                    {
                        Phone = CountryCodePrefix + Phone;
                    }

                }
                // A blank message leaves message as the empty string.
                if (!string.IsNullOrWhiteSpace(parm.message))
                {
                    message = parm.message;

                }

                SendSMS(Phone, message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }


        /// <summary>
        /// Returns the empty string when the key is absent or its value is empty, so callers never
        /// receive null from here.
        /// </summary>
        private string GetAppSetting(Configuration config, string key)
        {
            KeyValueConfigurationElement element = config.AppSettings.Settings[key];
            if (element != null)
            {
                string value = element.Value;
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return string.Empty;
        }
        public void Dispose()
        {

        }

        public event EventHandler<PluginEventArgs> RaisePluginEvent;
        public void SendSMS(string Phone, string message)
        {
            try
            {
                // These two SNS SMS attributes carry the configured sender ID and SMS type along
                // with the publish request.
                Dictionary<string, MessageAttributeValue> messageAttributes = new Dictionary<string, MessageAttributeValue>();
                MessageAttributeValue senderIdAttribute = new MessageAttributeValue();
                senderIdAttribute.DataType = "String";
                senderIdAttribute.StringValue = senderID;

                MessageAttributeValue smsTypeAttribute = new MessageAttributeValue();
                smsTypeAttribute.DataType = "String";
                smsTypeAttribute.StringValue = SMSType;

                messageAttributes.Add("AWS.SNS.SMS.SenderID", senderIdAttribute);
                messageAttributes.Add("AWS.SNS.SMS.SMSType", smsTypeAttribute);

                // A new client is created for each send, and it always targets the US West 2
                // region.
                AmazonSimpleNotificationServiceClient _client = new AmazonSimpleNotificationServiceClient(awsAccessKey, awsSecretAccessKey, RegionEndpoint.USWest2);

                PublishRequest _request = new PublishRequest();
                _request.Message = message;
                _request.MessageAttributes = messageAttributes;

                //To Phone Number ADD
                _request.PhoneNumber = Phone;


                // Publish is a synchronous call, so the caller blocks until SNS replies or the
                // call throws into the catch below.
                PublishResponse _response = _client.Publish(_request);

                // The HTTP status and the message ID returned by SNS are logged, so one send can
                // be matched to its SNS entry.
                _logger.Debug("Phone:" + Phone + ",HttpStatusCode:" + _response.HttpStatusCode.ToString() + ", MessageId:" + _response.MessageId);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }


    }
}
