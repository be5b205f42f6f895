#pragma warning disable 162
#pragma warning disable 219
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Interop;
using System.Xml.Linq;
using System.Xml;
using System.ComponentModel;
using System.Threading;
using CShellApp;
using CynoTecVMware;
using System.Windows;
using System.Windows.Controls;
using System.Security;

namespace Thinshell_Three.Citrix
{ 
    partial class CitrixStoreFrontConnector
    {
        #region variables
        /// <summary>
        /// connection.password and passwordNew are always passed through Decrypt before they go
        /// into a request body, so whatever is assigned to them must be in the form Decrypt
        /// accepts.
        /// </summary>
        private ThinShellAES aes;
        private string _logInURL;
        /// <summary>
        /// Holds service data taken from a 401 challenge by ParseWebException. serviceID holds the
        /// realm value and serviceUrl holds the serviceroot-hint path with its base address cut
        /// off. SendPost turns the pair into the for-service and for-service-url of a token
        /// request.
        /// </summary>
        private class ServiceObject
        {
            public string serviceID;
            public string serviceUrl;

            public ServiceObject(string sID, string sUrl)
            {
                this.serviceID = sID;
                this.serviceUrl = sUrl;
            }
        }
        /// <summary>
        /// The outcome of bg_DoWork, which bg_RunWorkerCompleted reads: Connect starts image
        /// gathering, NoConnect raises ResourcesComplete at once, and Retry starts the whole
        /// connect again.
        /// </summary>
        private CitrixConnect connectStatus { get; set; }
        private bool credentialsFailed = false;
        /// <summary>
        /// The scheme plus host of the profile's host, with no path. Every URL the server returns
        /// is rebased onto it, and most requests are built as baseURL plus a path.
        /// </summary>
        private string baseURL;
        /// <summary>
        /// The scheme plus host that the server reports for itself. It is learned once, from the
        /// first serviceroot-hint, endpoint URL or account address seen while it is still empty.
        /// After that it is replaced by baseURL inside returned URLs, so requests go to the address
        /// this client reached.
        /// </summary>
        private string baseURL_IsGateway;
        /// <summary>
        /// After the constructor, both flags only ever change from false to true. GetAuthentication
        /// sets isUsingGateway when CheckIsNetScaler finds a gateway page, and sets
        /// isGatewayAuthorized after a gateway login succeeds; both then hold for the connector's
        /// lifetime.
        /// </summary>
        private bool isUsingGateway = false;
        private bool isGatewayAuthorized = false;
        /// <summary>
        /// The path of the gateway login form, set by CheckIsNetScaler. While it is empty,
        /// GetGatewayAuthentication sends nothing and reports AUTHFAILED.
        /// </summary>
        private string gatewayLoginURL;
        /// <summary>
        /// The path from the PostBack element of a logon reply whose Result is update-credentials,
        /// set in SendPost. While it is non-empty, GetAccounts and bg_DoWork post the password
        /// change before logging on again.
        /// </summary>
        private string passwordPostBack;

        /// <summary>
        /// Builds request bodies from fixed templates and reads values out of XML replies. It holds
        /// no state beyond the template strings.
        /// </summary>
        private class CitrixXMLTemplates
        {
            #region xml templates
            //template for requesting tokens
            private string resourceRequest = "<?xml version=\"{4}\" encoding=\"{5}\" ?>" +
                                                "<requesttoken xmlns=\"{6}\">" +
                                                "<for-service>{0}</for-service>" +
                                                "<for-service-url>{1}</for-service-url>" +
                                                "<reqtokentemplate>{2}</reqtokentemplate>" +
                                                "<requested-lifetime>{3}</requested-lifetime>" +
                                                "<clientName>{7}</clientName>" +
                                                "<deviceId>{8}</deviceId>" +
                                                "</requesttoken>";

            /// <summary>
            /// Both placeholders of this template and of the launch template receive the same
            /// client name, so the server sees the client name as the device ID too.
            /// </summary>
            private string disconnect = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                        "<sessionParams xmlns=\"http://citrix.com/delivery-services/1-0/sessionparams\">" +
                                        "<clientName>{0}</clientName>" +
                                        "<deviceId>{1}</deviceId>" +
                                        "</sessionParams>";

            private string credentialsNetScaler =   "login={2}\\{0}&passwd={1}";
            //template for logging in
            private string credentials =        "StateContext=&loginBtn=Log+On&password={1}&saveCredentials=false&username={2}%5C{0}";
            /// <summary>
            /// The store's password change form: {0} is the old password, {1} the new one and {2}
            /// the confirmation. SendPost fills {1} and {2} with the same new password.
            /// </summary>
            private string credentialsUpdate =  "StateContext=&changePasswordBtn=OK&confirmPassword={2}&newPassword={1}&oldPassword={0}";
            /// <summary>
            /// Posted to the PostBack path of a successful change reply to confirm it; it carries
            /// no values.
            /// </summary>
            private string credentialsUpdateConfirmation = "StateContext=&changePasswordConfirmBtn=OK";
            /// <summary>
            /// The gateway password change body. GetGatewayAuthentication posts it once, and again
            /// when the gateway asks for confirmation.
            /// </summary>
            private string credentialsUpdateNetScaler = "response={0}";
            //domain\\username
            private string launchParams = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                          "<launchparams xmlns=\"http://citrix.com/delivery-services/1-0/launchparams\">" +
                                          "<clientName>{0}</clientName>" +
                                          "<deviceId>{1}</deviceId>" +
                                          "</launchparams>";
            #endregion
            #region xml functions
            public string GetDisconnectParams(string clientname)
            {
                return String.Format(this.disconnect, clientname,clientname);
            }   
            /// <summary>
            /// Arguments land in the template by index: forService {0}, forServiceURL {1}, template
            /// {2}, lifetime {3}, XML version {4}, encoding {5}, namespace {6}, and clientName in
            /// both {7} and {8}. String.Format inserts the values as given, without XML escaping.
            /// </summary>
            public string GetResourceRequest(string forService, string forServiceURL, string clientName, string reqtokentemplate = "", string requstedLifeTime = "01:00:00", string xmlVersion = "1.0", string encoding = "utf-8",
                                                            string requestToken = "http://citrix.com/delivery-services/1-0/auth/requesttoken")
            {
                return String.Format(this.resourceRequest, new object[] { forService, forServiceURL, reqtokentemplate, requstedLifeTime, xmlVersion, encoding, requestToken, clientName, clientName });
            }

            public string GetCredentials(string username, string password, string domain)
            {
                return String.Format(this.credentials, EncodeFormValue(username), EncodeFormValue(password), EncodeFormValue(domain));
            }

            public string GetCredentialsUpdate(string oldPassword, string newPassword, string confirmPassword)
            {
                return String.Format(this.credentialsUpdate, EncodeFormValue(oldPassword), EncodeFormValue(newPassword), EncodeFormValue(confirmPassword));
            }

            public string GetCredentialsUpdateNetScaler(string newPassword)
            {
                return String.Format(this.credentialsUpdateNetScaler, EncodeFormValue(newPassword));
            }

            public string GetCredentialsUpdateConfirmation()
            {
                return this.credentialsUpdateConfirmation;
            }

            public string GetCredentialsNetScaler(string username, string password, string domain)
            {
                return String.Format(this.credentialsNetScaler, EncodeFormValue(username), EncodeFormValue(password), EncodeFormValue(domain));
            }

            public string GetLaunchParams(string clientname)
            {
                return String.Format(this.launchParams, clientname,clientname);
            }

            /// <summary>
            /// Null or empty gives an empty field. Anything else is percent-encoded by
            /// Uri.EscapeDataString, so a password such as a&amp;b=c is sent as a%26b%3Dc and
            /// cannot split into extra form fields.
            /// </summary>
            private string EncodeFormValue(string value)
            {
                return String.IsNullOrEmpty(value) ? "" : Uri.EscapeDataString(value);
            }

            /// <summary>
            /// Returns the text of the first element named elementName. When secondElement is set,
            /// it instead returns the text of the first child with that name, found while walking
            /// those elements in document order. Empty input or no match gives an empty string.
            /// Text that is not XML makes LoadXml throw an XmlException, which callers must catch.
            /// Names are matched case-sensitively.
            /// </summary>
            public string parseXMLSingle(string xml, string elementName, string secondElement = "")
            {
                string val = "";
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the document fetches no external DTD or entity.
                doc.XmlResolver = null;
                if (xml.Length > 0)
                    doc.LoadXml(xml);
                XmlNodeList elemList = doc.GetElementsByTagName(elementName);
                if (elemList.Count < 1)
                    return val;
                foreach (XmlNode x in elemList)
                {
                    // Without a child name, the first matching element's own text is returned at
                    // once.
                    if (String.IsNullOrEmpty(secondElement))
                    {
                        val = x.InnerText;
                        return val;
                    }
                    XmlNodeList childnodes = x.ChildNodes;
                    foreach (XmlNode value in childnodes)
                    {
                        if (value.Name == secondElement)
                        {
                            val = value.InnerText.ToString();
                            return val;
                        }
                    }
                }
                return val;
            }

            /// <summary>
            /// Returns one entry per element named elementName, in document order. When
            /// secondElement is set, each element adds one entry per matching direct child, or a
            /// single empty string when none matches. For resources A, B and C where only B lacks
            /// an icon, the icon list is [iconA, '', iconC] and stays aligned with the title list.
            /// A resource with two matching children adds two entries and shifts every later index.
            /// </summary>
            public List<string> parseXML(string xml, string elementName, string secondElement="")
            {
                List<string> val = new List<string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (xml.Length > 0)
                    doc.LoadXml(xml);
                XmlNodeList elemList = doc.GetElementsByTagName(elementName);
                if (elemList.Count < 1)
                    return val;
                foreach (XmlNode x in elemList)
                {
                    if(String.IsNullOrEmpty(secondElement))
                    {
                        val.Add(x.InnerText);
                        continue;
                    }
                    XmlNodeList childnodes = x.ChildNodes;
                    bool hasAdded = false;
                    foreach (XmlNode value in childnodes)
                    {
                        if (value.Name == secondElement)
                        {
                            hasAdded = true;
                            val.Add(value.InnerText.ToString());
                        }
                    }
                    // This keeps the list at one entry per element even when the child is missing,
                    // which ParseResources relies on.
                    if (hasAdded == false)
                        val.Add("");
                }
                return val;
            }
            #endregion
        }

        //add resource to this list once it's parsed for easy reference elsewhere
        List<string> webLog;
        /// <summary>
        /// URLs listed by the store's endpoint document, refilled by GetEndPoints on each connect.
        /// Disconnect and GetResourceAuthentication pick entries by substring ('disconnect',
        /// 'resource'), so the list order decides which match is used.
        /// </summary>
        List<string> endPoints;
        private CitrixXMLTemplates xmlTemplates;
        /// <summary>
        /// A private copy of the profile passed in. Prompts write credentials here, and password
        /// changes replace its password; the caller's object, kept in passedProfile, is not
        /// modified by this class.
        /// </summary>
        private CitrixProfile connection;
        /// <summary>
        /// The store path for the first authenticated request. baseURL plus this path is also the
        /// authTokens key under which GetAuthentication stores the exchanged token.
        /// </summary>
        private string initializeURLExtension;
        /// <summary>
        /// Shared by every request InitializeWebRequest builds, so cookies set by one reply, such
        /// as the gateway session, are sent with all later requests. GetGatewayAuthentication
        /// replaces it after a failed login, which drops every cookie held so far.
        /// </summary>
        private CookieContainer cookieContainer;
        /// <summary>
        /// Resources parsed from the store's reply. InitializeConnection clears the list,
        /// ParseResources fills it, CheckResourcesICA prunes it, and callers get the same object
        /// through GetResourcesList.
        /// </summary>
        private List<CitrixResource> resources;
        /// <summary>
        /// The realm from the latest 401 challenge. SendPost uses it when a token request's URL has
        /// no entry in the service map.
        /// </summary>
        private string lastKnownServiceID;
        /// <summary>
        /// The token sent in the Authorization header of image, launch and disconnect requests. An
        /// empty value means no header is added, as happens when the resource endpoint answered
        /// without a 401.
        /// </summary>
        private string resourcesAuth = "";
        private Logger Log;
        public string logInURL
        {
            get { return _logInURL; }
            set { _logInURL = value; }
        }

        int citrixTimeout;
        /// <summary>
        /// The result of one HTTP exchange. webCode starts as SUCCESS, so a method that never sets
        /// it reports success. responseXML holds any text body, including HTML or an error page;
        /// responseBytes holds only an image body; responseUrls holds the auth locations taken from
        /// a 401.
        /// </summary>
        public class CitrixWebResponse
        {
            public string responseText { get; set; }
            public WebEncode webCode { get; set; }
            public List<string> responseUrls { get; set; }
            public WebException webEx { get; set; }
            public string responseXML { get; set; }
            public byte[] responseBytes { get; set; }

            public CitrixWebResponse()
            {
                responseUrls = new List<string>();
                responseXML = "";
                webCode = WebEncode.SUCCESS;
                responseBytes = null;
            }

            public CitrixWebResponse(WebException webEx)
                : this()
            {
                this.webEx = webEx;
            }
        }
        /// <summary>
        /// The first End-point URL from the discovery document, rebased for the gateway.
        /// GetEndPoints reads the URL list from it.
        /// </summary>
        string endPointURL;
        /// <summary>
        /// Tokens keyed by full URL. The first auth location gets the logon token, and baseURL plus
        /// the request path gets the exchanged store token. A key is added only when absent, so the
        /// first token stored for a URL stays.
        /// </summary>
        Dictionary <string, string> authTokens;

        //create an event that can be subscribed to
        public event EventHandler<CitrixResourceEventArgs> ResourceGathered;
        /// <summary>
        /// ResourceGathered is raised once per resource, and ResourcesComplete when gathering ends
        /// or the connect fails. Both can be raised on worker threads, so UI subscribers must
        /// marshal to the dispatcher themselves.
        /// </summary>
        public event EventHandler ResourcesComplete;
        #endregion
        #region constructor
        private CitrixProfile passedProfile;
        
        private void GetSettingsLog()
        {
        }
        /// <summary>
        /// Copies the profile, makes sure its host carries a scheme, and derives baseURL. All other
        /// state starts empty, so endpoints, tokens and resources exist only after
        /// InitializeConnection or GetAccounts has run.
        /// </summary>
        public CitrixStoreFrontConnector(CitrixProfile _connection)
        {
            // Working on a copy keeps credential changes and the added scheme off the caller's
            // object.
            connection = new CitrixProfile(_connection);
            this.passedProfile = _connection;
            // A host without a scheme is taken as https.
            string start = "https://";
            if (connection.host.StartsWith("http://"))
            {
                start = "http://";
            }
            else if (!connection.host.StartsWith("https://"))
            {
                connection.host = start + connection.host;
            }
            try
            {
                if (!String.IsNullOrWhiteSpace(start))
                {
                    string tempHost = connection.host.Substring(start.Length, connection.host.Length - start.Length);
                    string[] arr = tempHost.Split('/');
                    this.baseURL = start + arr[0];
                }
            }
            catch { }
            this.aes = new ThinShellAES();
            this.webLog = new List<string>();
            cookieContainer = new CookieContainer();
            resourcesAuth = "";
            authTokens = new Dictionary<string, string>();
            this.initializeURLExtension = "/Citrix/Roaming/accounts";
            xmlTemplates = new CitrixXMLTemplates();
            this.endPoints = new List<string>();
            this.resources = new List<CitrixResource>();
            isUsingGateway = false;
            isGatewayAuthorized = false;
            gatewayLoginURL = "";
            // Uses the caller's logger when one is given; otherwise each connection name gets its
            // own log under the temp folder.
            this.Log = _connection.Log;
            
            if (Log == null) {
                Log = new Logger(System.IO.Path.GetTempPath() + @"ZalbeVioLogs/CitrixLogs/" + _connection.connectionName);
            }
            logInURL = "";
        }
        #endregion

        #region public functions
        //gets a list of all the accounts assoicated with the passed URL
        public List<StoreFrontAccount> GetAccounts(CitrixWebResponse citrixResponse)
        {
            //discover user and password (and domain if domainpasteurized) from profile
            CitrixCredentialsPrompt.PromptType promptType =  CitrixCredentialsPrompt.PromptType.Standard;
            // Logs on with the stored credentials, then asks the user again until logon succeeds
            // or the prompt is cancelled, and finally reads the Service entries of the accounts
            // reply. Cancelling returns null; a logon whose reply has no Service elements returns
            // an empty list. The prompt window is shown directly, so this must run on the UI
            // thread.
            CitrixProfile passwordProfile = new CitrixProfile();
            // Only the caller's object gets AUTHFAILED. The logon results below are held in the
            // local reference and are not handed back to the caller.
            citrixResponse.webCode = WebEncode.AUTHFAILED;
            List<StoreFrontAccount> accounts = null;
            bool outterLoop = true;
            //first swing at authentication
            citrixResponse = GetAuthentication(initializeURLExtension, "GET", xmlEncode.Credentials);
            if (citrixResponse.webCode == WebEncode.SUCCESS)
                outterLoop = false;

            while (outterLoop)
            {
                // The first prompt shows the empty fields of a fresh profile. After that,
                // passwordProfile refers to connection, so later prompts show the values the user
                // just typed.
                CitrixCredentialsPrompt prompt = new CitrixCredentialsPrompt(passwordProfile.connectionName, passwordProfile.username, passwordProfile.password, passwordProfile.domain, promptType);
                if (prompt.ShowDialog().Value)
                {
                    connection.username = prompt.username;
                    connection.password = prompt.password;
                    connection.domain = prompt.domain;
                    connection.passwordNew = prompt.passwordNew;
                    // From here on, passwordProfile is the same object as connection, not a copy.
                    passwordProfile = connection;

                    // A password change left pending by an earlier update-credentials reply is
                    // posted first, using the old and new passwords just entered.
                    if (!string.IsNullOrEmpty(passwordPostBack))
                    {
                        UpdateStoreFrontPassword();
                    }
                    citrixResponse = GetAuthentication(initializeURLExtension, "GET", xmlEncode.Credentials);

                    if (citrixResponse.webCode == WebEncode.SUCCESS)
                        outterLoop = false;

                    // An update-credentials reply keeps the loop going with the change-password
                    // prompt; any other failure goes back to the standard prompt.
                    if (citrixResponse.webCode == WebEncode.UpdatePass)
                    {
                        promptType = CitrixCredentialsPrompt.PromptType.UpdatePassword;
                        continue;
                    }
                    promptType = CitrixCredentialsPrompt.PromptType.Standard;
                }
                else
                {
                    return null;
                }
            }

            //now we should have a valid post back
            if (citrixResponse.webCode == WebEncode.SUCCESS)
            {
                accounts = new List<StoreFrontAccount>();

                // The reply is the accounts document fetched by GetAuthentication's last GET. Each
                // Service element becomes one account, and child names are compared in lower case.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (citrixResponse.responseXML.Length > 0)
                    doc.LoadXml(citrixResponse.responseXML);
                XmlNodeList elemList = doc.GetElementsByTagName("Service");
                if (elemList != null || elemList.Count > 0)
                {
                    for (int i = 0; i < elemList.Count; i++)
                    {
                        StoreFrontAccount singleserver = new StoreFrontAccount();
                        XmlNodeList childnodes = elemList[i].ChildNodes;
                        if (childnodes != null && childnodes.Count > 0)
                        {
                            foreach (XmlNode x in childnodes)
                            {
                                if (x.Name.ToLower() == "srid")
                                {
                                    singleserver.id = x.InnerText;
                                }
                                else if (x.Name.ToLower() == "name")
                                {
                                    singleserver.name = x.InnerText;
                                }
                                else if (x.Name.ToLower() == "address")
                                {
                                    singleserver.address = x.InnerText;
                                    if (singleserver.address.EndsWith("/discovery"))
                                    {
                                        singleserver.address = singleserver.address.Substring(0, singleserver.address.LastIndexOf("/discovery"));
                                        // build base url address for services
                                        // don't clobber defined url since the logonURL is based off it.
                                        if (isUsingGateway && !string.IsNullOrEmpty(baseURL) && !string.IsNullOrEmpty(baseURL_IsGateway))
                                        {
                                            singleserver.address = singleserver.address.Replace(baseURL_IsGateway, baseURL); 
                                        }
                                        else if (string.IsNullOrEmpty(baseURL_IsGateway))
                                        {
                                            baseURL_IsGateway = ParseBaseAddress(singleserver.address);
                                            singleserver.address = singleserver.address.Replace(baseURL_IsGateway, baseURL);
                                        }
                                    }
                                }
                            }
                        }
                        // Accounts are added even when some children are missing; those fields
                        // stay unset.
                        accounts.Add(singleserver);
                    }
                }
            }
            return accounts;
        }

        /// <summary>
        /// Reads the discovery document at host plus /discovery, takes its first End-point URL,
        /// then reads that document's url elements into endPoints. Both discovery lists must be
        /// non-empty, or the result is HTTP400 and endPoints stays empty. The code returned is that
        /// of the last request made, and neither request carries an Authorization header.
        /// </summary>
        CitrixWebResponse GetEndPoints()
        {
            CitrixWebResponse webResponse = new CitrixWebResponse();
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            string preAuthEndPoint = "";           
            HttpWebRequest httpWebRequest = null;
            // The list is cleared first, so a failed discovery never leaves the previous connect's
            // URLs behind.
            endPoints.Clear();

            preAuthEndPoint = connection.host + "/discovery";

            try
            {
                InitializeWebRequest(out httpWebRequest, preAuthEndPoint, "GET", "application/vnd.citrix.requesttoken+xml");
                webResponse = SendGet(httpWebRequest, serviceID);

                if (webResponse.webCode == WebEncode.SUCCESS)
                {
                    // AuthEnd-point is only checked for presence; its text is not used.
                    List<string> authEndPointStrings = xmlTemplates.parseXML(webResponse.responseXML, "AuthEnd-point");
                    List<string> endPointStrings = xmlTemplates.parseXML(webResponse.responseXML, "End-point");

                    if (authEndPointStrings.Count > 0 && endPointStrings.Count > 0)
                    {
                        endPointURL = endPointStrings[0];
                        // StoreFront URL's passed via Netscaler gateway come back with internal addresses.  Check if Netscaler is used and if so, convert
                        // each internal url with netscaler header to reflect new url.
                        if (isUsingGateway)
                        {
                            if (string.IsNullOrEmpty(baseURL_IsGateway))
                            {
                                // Behind a gateway, the first endpoint URL seen sets the internal
                                // base when no 401 has set it yet.
                                baseURL_IsGateway = ParseBaseAddress(endPointURL);
                            }
                            endPointURL = endPointURL.Replace(baseURL_IsGateway, baseURL);
                        }
                        webResponse.webCode = WebEncode.SUCCESS;
                    }
                    else
                    {
                        webResponse.webCode = WebEncode.HTTP400;
                    }
                }
                if (webResponse.webCode == WebEncode.SUCCESS)
                {
                    InitializeWebRequest(out httpWebRequest, endPointURL, "GET", "application/vnd.citrix.requesttoken+xml");
                    webResponse = SendGet(httpWebRequest, serviceID);
                    // URLs are read even when this GET failed. A body without url elements adds
                    // none, while a body that is not XML throws and is logged below.
                    List<string> urlList = xmlTemplates.parseXML(webResponse.responseXML, "url");
                    if (urlList.Count > 0)
                    {
                        for (int i = 0; i < urlList.Count; i++)
                        {
                            if (isUsingGateway)
                            {
                                urlList[i] = urlList[i].Replace(baseURL_IsGateway, baseURL);
                            }
                            endPoints.Add(urlList[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the last response is returned as it is, so its code
                // can still read SUCCESS when the failure came from parsing.
                Log.Log("Unable to find end points");
            }
            return webResponse;
        }

        /// <summary>
        /// Runs on the thread started by bg_RunWorkerCompleted. The lock on the connector stops two
        /// of these runs from overlapping. ResourcesComplete is raised here after GetResources
        /// returns or throws, and also when the list is empty.
        /// </summary>
        void ThreadInitialize() {
            lock (this) { 
            CitrixWebResponse status = new CitrixWebResponse();
            try
            {
                if (resources != null && resources.Count > 0)
                {
                    GetResources();
                }
            }
            catch (Exception E)
            {
                Log.Log("Failed to get resources from host");
                if (status != null)
                    status.webCode = WebEncode.HTTP400;
            }

            if (ResourcesComplete != null)
            {
                EventHandler handler = ResourcesComplete;
                handler(this, new EventArgs());
            }
            }
        }

        /// <summary>
        /// Posts the session parameters to the first endpoint whose URL contains 'disconnect' in
        /// any case, with the resource token when one is held. It does nothing when endpoints were
        /// never loaded or none matches, and the reply is not inspected.
        /// </summary>
        public void Disconnect()
        {
            
            CitrixWebResponse webResponse = new CitrixWebResponse();
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            string endPointURLWithAddon = "";
            // The token is read once, before the request is built.
            string tempToken = resourcesAuth;
            
            HttpWebRequest httpWebRequest = null;

            if (endPoints.Count > 0)
            {
                foreach (var item in endPoints)
                {
                    if (item.ToLower().IndexOf("disconnect") != -1)
                    {
                        endPointURLWithAddon = item;
                        break;
                    }
                }

            }
            else
            {
                return;
            }

            if (!String.IsNullOrEmpty(endPointURLWithAddon))
            {
                    InitializeWebRequest(out httpWebRequest, endPointURLWithAddon, "POST", "application/vnd.citrix.launchparams+xml");
                    // The Accept and Content-Type set here override the launch values that
                    // InitializeWebRequest put on the request.
                    httpWebRequest.Accept = "application/vnd.citrix.sessionresults+xml";
                    httpWebRequest.ContentType = "application/vnd.citrix.sessionparams+xml";
                    if (!String.IsNullOrEmpty(tempToken)) {
                        httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + tempToken);
                    }

                    webResponse = SendPost(httpWebRequest, xmlEncode.Disconnect, serviceID);
            }
        }

        /// <summary>
        /// Starts a connect in the background and returns at once; results arrive through
        /// ResourceGathered and ResourcesComplete. When this is called from the UI thread,
        /// BackgroundWorker runs bg_RunWorkerCompleted back on that thread.
        /// </summary>
        public void InitializeConnection()
        {
            // The list is emptied before the worker starts, so readers of GetResourcesList see it
            // empty until ParseResources fills it.
            resources.Clear(); 
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler(bg_DoWork);
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
            bg.RunWorkerAsync();
        }
        /// <summary>
        /// Posts the old and new passwords to the pending PostBack path, and only when both
        /// password fields are set. SendPost then handles the server's confirmation step and adopts
        /// the new password on the profile copy.
        /// </summary>
        private void UpdateStoreFrontPassword()
        {
            if (connection != null && !string.IsNullOrEmpty(connection.password) && !string.IsNullOrEmpty(connection.passwordNew))
            {
                HttpWebRequest passwordUpdateRequest;
                string tempUrl;
                try
                {
                    // A null baseURL makes String.Copy throw, and the prefix then becomes empty.
                    tempUrl = String.Copy(baseURL);
                }
                catch
                {
                    tempUrl = "";
                }
                Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
                
                //passwordreset
                InitializeWebRequest(out passwordUpdateRequest, tempUrl + passwordPostBack, "POST", "application/x-www-form-urlencoded");
                SendPost(passwordUpdateRequest, xmlEncode.CredentialsUpdate, serviceID);
            }
        }
        /// <summary>
        /// Runs the whole logon chain on the worker thread: optional password change, logon,
        /// endpoints, resource token and resource list. The code left in webResponse comes from the
        /// last step that ran, and that code alone decides connectStatus. For example, when
        /// discovery returns no url elements, the SUCCESS from GetEndPoints still counts as
        /// connected with no resources.
        /// </summary>
        void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts as NoConnect, so any path that sets nothing, including an exception, ends
            // without a connect.
            connectStatus = CitrixConnect.NoConnect;
            try
            {
                if (!string.IsNullOrEmpty(passwordPostBack))
                {
                    UpdateStoreFrontPassword();
                }
                //first swing at authentication
                CitrixWebResponse webResponse = GetAuthentication(initializeURLExtension, "GET", xmlEncode.Credentials);
                
                //gets endpoints
                if (webResponse.webCode == WebEncode.SUCCESS)
                {
                    webResponse = GetEndPoints();
                    if(endPoints != null && endPoints.Count > 0)
                    {
                        //populate the resource list with resources
                        webResponse = GetResourceAuthentication();
                        if (webResponse != null && webResponse.webCode == WebEncode.SUCCESS)
                        {
                            ParseResources(webResponse.responseXML);
                            // Resources without a launch URL are dropped before any listener sees
                            // the list.
                            CheckResourcesICA();
                        }
                    }
                }

                //success
                if (connection.logonMethod == 0)
                {
                    // For explicit logon (method 0), a rejected or missing token, or a
                    // password-change request, asks the user again. Other failures, such as
                    // HTTP400 or HTTP500, leave NoConnect with no prompt.
                    if (webResponse.webCode == WebEncode.NoAuthToken ||
                        webResponse.webCode == WebEncode.AUTHFAILED || webResponse.webCode == WebEncode.UpdatePass)
                    {

                        CitrixCredentialsPrompt.PromptType promptType = CitrixCredentialsPrompt.PromptType.Standard;

                        // A change request shows the new-password form. Otherwise, with autoLogon
                        // set, the stored credentials were tried without the user, so the prompt
                        // says they were wrong.
                        if (webResponse.webCode == WebEncode.UpdatePass)
                        {
                            promptType = CitrixCredentialsPrompt.PromptType.UpdatePassword;
                        }
                        else if (connection.autoLogon == true)
                        {
                            promptType = CitrixCredentialsPrompt.PromptType.IncorrectCredentials;
                        }


                        try
                        {
                            // The prompt is a window, so it is created and shown on the UI thread
                            // through Dispatcher.Invoke, which blocks the worker until the user
                            // closes it.
                            Action action = () =>
                            {
                                CitrixCredentialsPrompt updateCredentialsPrompt = new CitrixCredentialsPrompt(connection.connectionName,
                                                                                                              connection.username,
                                                                                                              connection.password,
                                                                                                              connection.domain,
                                                                                                              promptType);
                                if (updateCredentialsPrompt.ShowDialog().Value)
                                {
                                    connection.username = updateCredentialsPrompt.username;
                                    connection.password = updateCredentialsPrompt.password;
                                    connection.passwordNew = updateCredentialsPrompt.passwordNew;
                                    connection.domain = updateCredentialsPrompt.domain;

                                    // Retry makes bg_RunWorkerCompleted start a fresh connect with
                                    // the new values.
                                    connectStatus = CitrixConnect.Retry;
                                    credentialsFailed = true;
                                }
                                else
                                {
                                    connectStatus = CitrixConnect.NoConnect;
                                }
                            };
                            Application.Current.Dispatcher.Invoke(action, new object[] { });
                            return;
                        }
                        catch
                        {
                            // If the dispatcher call throws, the status stays NoConnect.
                            return;
                        }
                    }
                    else if (webResponse.webCode == WebEncode.SUCCESS)
                    {
                        connectStatus = CitrixConnect.Connect;
                        credentialsFailed = false;
                    }
                }
                else
                {
                    // Certificate and integrated logon never prompt. A failure shows a message box
                    // from the worker thread and ends as NoConnect.
                    if (webResponse.webCode == WebEncode.SUCCESS)
                    {
                        connectStatus = CitrixConnect.Connect;
                    }
                    else
                    {
                        connectStatus = CitrixConnect.NoConnect;
                        MessageBox.Show(Thinshell_Three.Properties.Resources.Citrix_Error_AuthenticationFailed);
                    }
                }
            }
            catch
            {
                // Any exception in the chain ends as NoConnect.
                connectStatus = CitrixConnect.NoConnect;
                credentialsFailed = false;
            }
        }

        /// <summary>
        /// Chooses the next step from connectStatus. Connect hands image gathering to a new thread
        /// so this handler returns quickly. NoConnect raises ResourcesComplete straight away so
        /// listeners stop waiting. Retry runs InitializeConnection again, which clears the list and
        /// starts another worker. Exceptions are swallowed.
        /// </summary>
        void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (connectStatus == CitrixConnect.Connect)
                {
                    try
                    {
                        //begin threading of all logon related actions.
                        ThreadStart st = new ThreadStart(ThreadInitialize);
                        Thread t = new Thread(st);
                        try
                        {
                            // If the thread cannot start, only a log line is written and
                            // ResourcesComplete is not raised.
                            t.Start();
                        }
                        catch (Exception E)
                        {
                            Log.Log("Failed to get resources from host");
                        }
                        return;
                    }
                    catch
                    {
                        return;
                    }
                }
                else if (connectStatus == CitrixConnect.NoConnect)
                {
                    if (ResourcesComplete != null)
                    {
                        EventHandler handler = ResourcesComplete;
                        handler(this, new EventArgs());
                    }
                }
                else if (connectStatus == CitrixConnect.Retry)
                {
                    InitializeConnection();
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Rebases each resource's URLs onto baseURL, then starts one BackgroundWorker per resource
        /// to fetch its image. It neither waits for the workers nor raises ResourceGathered or
        /// ResourcesComplete.
        /// </summary>
        void InitializeGetResources()
        {
            try
            {
                if (resources != null && resources.Count > 0)
                {
                    foreach (CitrixResource resource in resources)
                    {
                        //StoreFront URL's passed via Netscaler gateway come back with internal addresses.  Check if Netscaler is used and if so, convert
                        // each internal url with netscaler header to reflect new url.
                        if (isUsingGateway && !string.IsNullOrEmpty(baseURL_IsGateway) && !string.IsNullOrEmpty(baseURL))
                        {
                            // This is done only when both bases are known, since Replace throws on
                            // a null or empty old value.
                            resource.icaURL = resource.icaURL.Replace(baseURL_IsGateway, baseURL);
                            resource.iconURL = resource.iconURL.Replace(baseURL_IsGateway, baseURL);
                            resource.imageURL = resource.imageURL.Replace(baseURL_IsGateway, baseURL);
                        }


                        BackgroundWorker bg = new BackgroundWorker();
                        bg.DoWork += new DoWorkEventHandler(bg_DoWorkResource);
                        bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompletedResource);
                        bg.RunWorkerAsync(resource);
                    }
                }
            }
            catch(Exception E)
            {
                Log.Log("Failed to get resources from host");
            }
        }

        #region backgroundworker for resources and icons
        /// <summary>
        /// Fetches one resource's image with the resource token and stores the bytes; any failure
        /// leaves imageData as it was. The lock on the resource keeps this worker and
        /// GetICA_BG_DoWork from editing the same object at once.
        /// </summary>
        void bg_DoWorkResource(object sender, DoWorkEventArgs e)
        {
            CitrixResource resource = (CitrixResource)e.Argument;
            lock (resource)
            {
                try
                {

                    Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
                    HttpWebRequest httpWebRequest = null;
                    CitrixWebResponse webResponse = new CitrixWebResponse();
                            InitializeWebRequest(out httpWebRequest, resource.imageURL, "GET", "application/vnd.citrix.requesttoken+xml");
                            if(!String.IsNullOrEmpty(resourcesAuth)) {
                            httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + resourcesAuth);
                            }
                            webResponse = SendGet(httpWebRequest, serviceID);

                            // SendGet fills responseBytes only when the reply's Content-Type
                            // contains 'image', so a text or error reply leaves the old data in
                            // place.
                            if (webResponse.webCode == WebEncode.SUCCESS && webResponse.responseBytes != null)
                            {
                                resource.imageData = webResponse.responseBytes;
                            }
                }
                catch 
                {
                }
            }
        }
        void bg_RunWorkerCompletedResource(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        //acquires authorization token for the Authorization header on future requests.
        CitrixWebResponse GetResourceAuthentication()
        {
            // Asks each endpoint whose URL contains 'resource', in list order. A reply other than
            // 401 ends the search with no token. A 401 runs the full logon against that URL's path
            // and, on success, takes the token stored under the full URL. On success the returned
            // reply's XML is the resource list, which bg_DoWork parses.
            CitrixWebResponse webResponse = new CitrixWebResponse();
            if (endPoints != null && endPoints.Count > 0)
            {
                Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
                HttpWebRequest httpWebRequest = null;
                List<string> endPointsWithAddon = new List<string>();
                if(endPoints.Count > 0) {
                    foreach (var item in endPoints)
                    {
                        if(item.IndexOf("resource") != -1) {
                            endPointsWithAddon.Add(item);
                        }
                    }
                }

                // When no endpoint contains 'resource', the fixed path below becomes the only
                // candidate, used as given.
                if (endPointsWithAddon.Count == 0 )
                {
                    endPointsWithAddon.Add("/resources/v2/withoutautoprovision");
                }

                try {
                    foreach (var item in endPointsWithAddon)
                    {
                        InitializeWebRequest(out httpWebRequest, item, "GET", "application/vnd.citrix.requesttoken+xml");
                        webResponse = SendGet(httpWebRequest, serviceID);
                        if (webResponse.webCode == WebEncode.HTTP401)
                        {
                            // The path is the endpoint minus baseURL, and GetAuthentication stores
                            // the store token under baseURL plus that path. That key equals the
                            // endpoint when the endpoint starts with baseURL: with baseURL B and
                            // endpoint B/Citrix/Store/resources/v2, the key is
                            // B/Citrix/Store/resources/v2.
                            webResponse = GetAuthentication(item.Substring(baseURL.Length), "GET", xmlEncode.Credentials);
                            if (webResponse.webCode == WebEncode.SUCCESS){
                                try
                                {
                                    // A missing key turns the result into HTTP400, and the next
                                    // candidate is tried.
                                    resourcesAuth = authTokens[item];
                                    break;
                                } catch(KeyNotFoundException)
                                {
                                    webResponse.webCode = WebEncode.HTTP400;
                                }

                            }
                        }
                        else
                        {
                            // Any code other than 401, whether success or failure, means no token
                            // is used, and the search stops.
                            resourcesAuth = "";
                            break;
                        }
                    }
                // A message appears only for a 500 on the last attempt, and it is shown from the
                // worker thread.
                if (webResponse.webCode == WebEncode.HTTP500)
                {
                    Log.Log("Failed to acquire StoreFront resources.");
                    System.Windows.Forms.MessageBox.Show(Thinshell_Three.Properties.Resources.Citrix_Error_FailedToGatherResources);
                }


                }catch (WebException webEx) {
                    Log.Log("Not able to authenticate resource request");
                    webResponse.webCode = WebEncode.HTTP400;
                }

                return webResponse;
            }
            else
            {
                Log.Log("Failed to acquire StoreFront end-points.");
                return webResponse;
            }
        }

        /// <summary>
        /// Gathers the image data of every resource on its own thread and raises ResourcesComplete once all are done
        /// </summary>
        void GetResources()
        {
            // Starts one thread per resource, waits for all of them with Join, then raises
            // ResourcesComplete, so that event comes only after every ResourceGathered. When a
            // gateway is in use, each resource's launch, icon and image URLs are rebased onto
            // baseURL first.
            if (resources != null && resources.Count > 0)
            {
                 List<Thread> activeThreads = new List<Thread>();
                foreach (CitrixResource resource in resources)
                {
                    //one thread per resource
                                            if (isUsingGateway)
                        {
                            resource.icaURL = resource.icaURL.Replace(baseURL_IsGateway, baseURL);
                            resource.iconURL = resource.iconURL.Replace(baseURL_IsGateway, baseURL);
                            resource.imageURL = resource.imageURL.Replace(baseURL_IsGateway, baseURL);
                        }
                    try
                    {
                        // Each thread runs ThreadGatherResource for the resource of its own
                        // iteration.
                        ThreadStart st = delegate { ThreadGatherResource(resource); };
                        Thread t = new Thread(st);
                        // A thread that fails to start is never added to the join list, so the
                        // wait does not include it.
                        t.Start();
                        activeThreads.Add(t);
                    }
                    catch (Exception E)
                    {
                    }
                    }

                foreach (Thread t in activeThreads)
                {
                    t.Join();
                }
                }
            if (ResourcesComplete != null)
            {
                EventHandler handler = ResourcesComplete;
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Downloads one resource's image, then raises ResourceGathered on the calling thread
        /// whether or not the download succeeded. imageData changes only when an image body
        /// arrived.
        /// </summary>
        public void ThreadGatherResource(CitrixResource resource)
        {
            // The handler is read once at the start, so a subscriber added during the download is
            // not called for this resource.
            EventHandler<CitrixResourceEventArgs> handler = ResourceGathered;
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            HttpWebRequest httpWebRequest = null;
            CitrixWebResponse webResponse = new CitrixWebResponse();

                    try
                    {
                        InitializeWebRequest(out httpWebRequest, resource.imageURL, "GET", "application/vnd.citrix.requesttoken+xml");
                        if (!String.IsNullOrEmpty(resourcesAuth))
                        {
                            httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + resourcesAuth);
                        }
                        webResponse = SendGet(httpWebRequest, serviceID);

                        if (webResponse.webCode == WebEncode.SUCCESS && webResponse.responseBytes != null)
                        {
                            resource.imageData = webResponse.responseBytes;
                        }
                    }
                    catch
                    {
                    }
            //Send off a handle that the resource has been gathered and can finish it's work
            if (handler != null)
            {
                handler(this, new CitrixResourceEventArgs(resource));
            }
        }

        /// <summary>
        /// Posts the launch parameters to the resource's launch URL and keeps the text of the first
        /// 'ica' element in icaData, adjusted for the connection bar setting. A reply without an
        /// 'ica' element leaves icaData empty. Any exception also empties it and is logged as
        /// SEVERE.
        /// </summary>
        void GetICA_BG_DoWork(object sender, DoWorkEventArgs e)
        {
            CitrixResource resource = (CitrixResource)e.Argument;
            lock (resource)
            {
                try
                {
                    CitrixWebResponse webResponse = new CitrixWebResponse();
                    Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
                    HttpWebRequest httpWebRequest = null;

                            InitializeWebRequest(out httpWebRequest, resource.icaURL, "POST", "application/vnd.citrix.launchparams+xml");
                            httpWebRequest.Accept = "application/vnd.citrix.launchdata+xml";
                        if (!String.IsNullOrEmpty(resourcesAuth))
                        {
                            httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + resourcesAuth);
                        }
                            
                            webResponse = SendPost(httpWebRequest, xmlEncode.LaunchParams, serviceID);
                            // A reply with no 'ica' element clears icaData below; a body that is
                            // not XML throws into the catch.
                            List<string> icaStrings = xmlTemplates.parseXML(webResponse.responseXML, "ica");
                            if (icaStrings.Count > 0)
                            {

                                resource.icaData = icaStrings[0];
                                if (!string.IsNullOrWhiteSpace(resource.icaData))
                                {
                                    // Only the first occurrence of the key, found regardless of
                                    // case, is edited.
                                    string connectionBarString = "ConnectionBar";
                                    int search = -1;
                                    try
                                    {
                                        search = resource.icaData.IndexOf(connectionBarString, StringComparison.OrdinalIgnoreCase);
                                    }
                                    catch
                                    {
                                        search = -1;
                                    }
                                    //enable connection bar if listed
                                    if (resource.showDesktopViewerToolbar)
                                    {
                                        if (search != -1)
                                        {
                                            string value = "";
                                            try
                                            {
                                                // Checks the two characters after the key:
                                                // 'ConnectionBar=0' becomes 'ConnectionBar=1'. Any
                                                // other value, such as '=true', is left alone, and
                                                // when fewer than two characters follow, Substring
                                                // throws and nothing changes.
                                                value = resource.icaData.Substring(search + connectionBarString.Length, 2);
                                                if (String.Equals(value, @"=0") || String.Equals(value, @"=1"))
                                                {
                                                    //remove existing value
                                                    resource.icaData = resource.icaData.Remove(search + connectionBarString.Length, 2);
                                                    //insert new value
                                                    resource.icaData = resource.icaData.Insert(search + connectionBarString.Length, @"=1");
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        else
                                        {
                                            // With no key present, 'ConnectionBar=1' is added on a
                                            // new line right after the section header named by the
                                            // publisher resource ID, so '[Desk1]' becomes
                                            // '[Desk1]\r\nConnectionBar=1'. When no such header
                                            // exists, the text stays as it is.
                                            string defString = @"[" + resource.publisherResourceId + @"]";
                                            int x;
                                            try
                                            {
                                                x = resource.icaData.IndexOf(defString);
                                            }
                                            catch
                                            {
                                                x = -1;
                                            }
                                            try
                                            {
                                                if (x != -1)
                                                    resource.icaData = resource.icaData.Insert(x + defString.Length, "\r\n" + connectionBarString + @"=1");
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                    //disable connection value if included already
                                    else
                                    {
                                        if (search != -1)
                                        {
                                            string value = "";
                                            try
                                            {
                                                // Removes the value and then the key name, so
                                                // '\r\nConnectionBar=1\r\n' leaves '\r\n\r\n'. A
                                                // value other than =0 or =1 stays behind without its
                                                // key, and a Substring failure removes nothing.
                                                value = resource.icaData.Substring(search + connectionBarString.Length, 2);
                                                if (String.Equals(value, @"=0") || String.Equals(value, @"=1"))
                                                {
                                                    resource.icaData = resource.icaData.Remove(search + connectionBarString.Length, 2);
                                                }
                                                resource.icaData = resource.icaData.Remove(search, connectionBarString.Length);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                resource.icaData = "";
                            }
                }
                catch(Exception err)
                {
                    if(resource != null)
                        resource.icaData = "";
                    Log.Log(err.Message, Util.LogLevel.SEVERE);
                }
            }
        }
        /// <summary>
        /// Sends the same launch request as GetICA_BG_DoWork, but on the caller's thread and
        /// without a lock, and returns the response so the caller can check webCode. An empty reply
        /// body leaves icaData untouched here, while a reply without an 'ica' element clears it.
        /// </summary>
        public CitrixWebResponse GetICA(CitrixResource resource)
        {
            CitrixWebResponse webResponse = new CitrixWebResponse();
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            HttpWebRequest httpWebRequest = null;

            try
            {
                InitializeWebRequest(out httpWebRequest, resource.icaURL, "POST", "application/vnd.citrix.launchparams+xml");
                httpWebRequest.Accept = "application/vnd.citrix.launchdata+xml";
                if (!String.IsNullOrEmpty(resourcesAuth))
                {
                    httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + resourcesAuth);
                }
                
                webResponse = SendPost(httpWebRequest, xmlEncode.LaunchParams, serviceID);
                if (webResponse != null && !string.IsNullOrEmpty(webResponse.responseXML))
                {
                    List <string> icaStrings = xmlTemplates.parseXML(webResponse.responseXML, "ica");
                    if (icaStrings.Count > 0)
                    {

                        resource.icaData = icaStrings[0];
                        if (!string.IsNullOrWhiteSpace(resource.icaData))
                        {
                            string connectionBarString = "ConnectionBar";
                            int search = -1;
                            try
                            {
                                search = resource.icaData.IndexOf(connectionBarString, StringComparison.OrdinalIgnoreCase);
                            }
                            catch
                            {
                                search = -1;
                            }
                            //enable connection bar if listed
                            if (resource.showDesktopViewerToolbar)
                            {
                                // The enable and disable edits follow the same rules as in
                                // GetICA_BG_DoWork, acting only on the first case-insensitive
                                // match of the key.
                                if (search != -1)
                                {
                                    string value = "";
                                    try
                                    {
                                        value = resource.icaData.Substring(search + connectionBarString.Length, 2);
                                        if (String.Equals(value, @"=0") || String.Equals(value,@"=1"))
                                        {
                                            //remove existing value
                                            resource.icaData = resource.icaData.Remove(search + connectionBarString.Length, 2);
                                            //insert new value
                                            resource.icaData = resource.icaData.Insert(search + connectionBarString.Length, @"=1");
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                                else
                                {
                                    string defString = @"[" + resource.publisherResourceId + @"]";
                                    int x;
                                    try
                                    {
                                        x = resource.icaData.IndexOf(defString);
                                    }
                                    catch
                                    {
                                        x = -1;
                                    }
                                    try
                                    {
                                        if (x != -1)
                                            resource.icaData = resource.icaData.Insert(x + defString.Length, "\r\n" + connectionBarString + @"=1");
                                    }
                                    catch
                                    {
                                        
                                    }
                                }
                            }
                                //disable connection value if included already
                            else
                            {
                                if (search != -1)
                                {
                                    string value = "";
                                    try
                                    {
                                        value = resource.icaData.Substring(search + connectionBarString.Length, 2);
                                        if (String.Equals(value, @"=0") || String.Equals(value, @"=1"))
                                        {
                                            resource.icaData = resource.icaData.Remove(search + connectionBarString.Length, 2);
                                        }
                                        resource.icaData = resource.icaData.Remove(search, connectionBarString.Length);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        resource.icaData = "";
                    }
                }
            }
            catch (Exception E)
            {
                if (resource != null)
                    resource.icaData = "";
                // The response returned is whatever was last received, so it can still read
                // SUCCESS when the failure came from parsing, even though icaData was emptied.
                Log.Log(E.Message, Util.LogLevel.SEVERE);
            }
            return webResponse;
        }
        #endregion

        #region parsing and interpretation of XML functions

        /// <summary>
        /// Method to make sure no resource is posted without an icaURL
        /// </summary>
        void CheckResourcesICA()
        {
            // Removes every resource whose launch URL is null or empty; isValid is true for the
            // entries to drop.
            for (int i = 0; i < resources.Count; i++)
            {
                bool isValid = false;
                if (String.IsNullOrEmpty(resources[i].icaURL))
                { isValid = true; }

                if (isValid)
                {
                    resources.Remove(resources[i]);
                    // Steps back after a removal, so the element that moved into slot i is checked
                    // too. For [A, B without URL, C], B is removed at i=1, i drops to 0, and the
                    // next pass checks C at 1.
                    i--;
                }
            }
        }
        /// <summary>
        /// Builds one CitrixResource per 'resource' element from six lists that parseXML keeps
        /// aligned by index; the title serves as the resource id. Empty input adds nothing, and
        /// text that is not XML throws in parseXML before any resource is added; that exception is
        /// logged.
        /// </summary>
        void ParseResources(  string xml)
        {
            if (xml.Length == 0)
            {
                return;
            }
            try
            {
                List<string> icaStrings = xmlTemplates.parseXML(xml, "resource", "launchica");
                List<string> iconStrings = xmlTemplates.parseXML(xml, "resource", "icon");
                List<string> imageStrings = xmlTemplates.parseXML(xml, "resource", "image");
                List<string> titleStrings = xmlTemplates.parseXML(xml, "resource", "title");
                List<string> resourceIDStrings = xmlTemplates.parseXML(xml, "resource", "publisherresourceid");
                List<string> resourceTypeStrings = xmlTemplates.parseXML(xml, "resource", "resourcetype");

                // Titles drive the count. The other lists have the same length because parseXML
                // adds an empty string for each missing child.
                for (int i = 0; i < titleStrings.Count; i++)
                {
                    try
                    {
                        CitrixResource resource = new CitrixResource();
                        try
                        {
                            resource.id = titleStrings[i];
                        }
                        catch
                        {
                            resource.id = "";
                        }
                        try
                        {
                            resource.imageURL = imageStrings[i];
                        }
                        catch
                        {
                            resource.imageURL = "";
                        }
                        try
                        {
                            resource.iconURL = iconStrings[i];
                        }
                        catch
                        {
                            resource.iconURL = "";
                        }
                        try
                        {
                            resource.icaURL = icaStrings[i];
                        }
                        catch
                        {
                            resource.icaURL = "";
                        }
                        try
                        {
                            resource.publisherResourceId = resourceIDStrings[i];
                        }
                        catch
                        {
                            resource.publisherResourceId = "";
                        }
                        
                        // The toolbar flag needs both the profile setting and a resource type
                        // containing 'Desktop', compared case-sensitively.
                        if (connection.showDesktopViewerToolbar)
                        {
                            if (resourceTypeStrings[i].Contains("Desktop"))
                            {
                                resource.showDesktopViewerToolbar = true;
                            }
                        }

                        // Duplicates are skipped only when CitrixResource equality treats the new
                        // object as equal to one already in the list.
                        if (!resources.Contains(resource))
                        {
                            resources.Add(resource);
                        }
                    }
                    catch (IndexOutOfRangeException index)
                    {
                    }
                }
            }
            catch(Exception E)
            {
                Log.Log("Error in resource parsing list");
            }
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Probes baseURL plus /vpn/index.html and reports a gateway when the page contains any of
        /// the profile's netScalerTitles, ignoring case and surrounding spaces. On a match it also
        /// sets gatewayLoginURL to the form action found in the page, or to the default login path.
        /// No title list, no match, or an exception before a match returns false.
        /// </summary>
        bool CheckIsNetScaler()
        {
            CitrixWebResponse webResponse = new CitrixWebResponse();
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            HttpWebRequest httpWebRequest;
            bool result = false;
            String response = "";
            string actionText = "action=";
            string netscalerTitle = "/vpn/index.html";
            try
            {
                InitializeWebRequest(out httpWebRequest, baseURL + netscalerTitle, "Get", "text/xml");
                webResponse = SendGet(httpWebRequest);
                // A 403 gets one identical retry, and the second answer is used either way.
                if (webResponse != null && webResponse.webCode == WebEncode.HTTP403)
                {
                    httpWebRequest = null;
                    InitializeWebRequest(out httpWebRequest, baseURL + netscalerTitle, "Get", "text/xml");
                    webResponse = SendGet(httpWebRequest);
                }
                // On an error reply, ParseWebException has already read the error body into
                // responseXML, so an error page can still match a title.
                if (webResponse != null && !string.IsNullOrEmpty(webResponse.responseXML))
                {
                    response = webResponse.responseXML;
                }

                if (webResponse != null && !string.IsNullOrEmpty(response) && connection.netScalerTitles != null && connection.netScalerTitles.Count > 0)
                {
                    bool found = false;

                    foreach (string title in connection.netScalerTitles)
                    {
                        found = StringHelper.Contains(response, title.Trim(),
                            StringComparison.OrdinalIgnoreCase);
                        if (found)
                        {
                            Log.Log("Found NetScaler: " + title, 3);
                            break;
                        }
                    }

                    if (found)
                    {
                        result = true;
                        gatewayLoginURL = "/cgi/login";
                        // look for 'action = "/cgi/login"'
                        if (response.Contains(actionText))
                        {
                            int index = response.IndexOf(actionText);
                            if (index != -1)
                            {
                                // Skips 'action=' and one more character, the opening quote, so
                                // action="/cgi/login" yields /cgi/login. With no closing quote,
                                // IndexOf gives -1 and Substring throws; the catch then keeps the
                                // default path, and result is already true.
                                index += (actionText.Length + 1);
                                string actionURL = response.Substring(index, response.Length - index);
                                index = actionURL.IndexOf('"');
                                actionURL = actionURL.Substring(0, index);
                                if (!String.IsNullOrEmpty(actionURL))
                                {
                                    gatewayLoginURL = actionURL;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }
        //gets and set vpn session for netscaler gateway
        private WebEncode GetGatewayAuthentication(CitrixWebResponse webResponse, Dictionary<string, ServiceObject> serviceID)
        {
            // Posts the gateway login form and returns SUCCESS when the reply contains 'Login
            // Successful.' and no longer contains the login path. An expired-password page is
            // answered with passwordNew when one is set; the answer is posted again when the
            // gateway asks for confirmation and adopted as the profile password on 'Success'.
            // Without passwordNew it returns UpdatePass so the caller prompts. The webResponse
            // argument is replaced only locally.
            WebEncode result = WebEncode.AUTHFAILED;
            HttpWebRequest httpWebRequest = null;
            string updatePasswordURL = "/cgi/dlge";
            string passwordExpired = "Password Expired, Please enter a new password";
            string passwordConfirm = "Please confirm password";
            if (!String.IsNullOrEmpty(gatewayLoginURL))
            {
                InitializeWebRequest(out httpWebRequest, baseURL + gatewayLoginURL, "Post", "application/x-www-form-urlencoded");
                webResponse = SendPost(httpWebRequest, xmlEncode.CredentialsNetScaler, serviceID);


                // Get/Set a vpn session.  This is specifically designed for Netscaler gateways

                if (!webResponse.responseXML.Contains(gatewayLoginURL) &&
                    webResponse.responseXML.Contains(@"Login Successful."))
                {
                    result = WebEncode.SUCCESS;
                }
                else
                {
                    // The expired and confirm texts are matched case-insensitively against the
                    // reply, so the gateway's wording must contain them exactly apart from case.
                    if (StringHelper.Contains(webResponse.responseXML, passwordExpired, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!String.IsNullOrEmpty(connection.passwordNew))
                        {
                            InitializeWebRequest(out httpWebRequest, baseURL + updatePasswordURL, "Post", "application/x-www-form-urlencoded");
                            webResponse = SendPost(httpWebRequest, xmlEncode.CredentialsUpdateNetScaler, serviceID);

                            //successful, now confirm
                            //confirm password
                            if (StringHelper.Contains(webResponse.responseXML, passwordConfirm, StringComparison.OrdinalIgnoreCase))
                            {
                                // The confirmation repeats the same new-password body.
                                InitializeWebRequest(out httpWebRequest, baseURL + updatePasswordURL, "Post", "application/x-www-form-urlencoded");
                                webResponse = SendPost(httpWebRequest, xmlEncode.CredentialsUpdateNetScaler, serviceID);

                                if (StringHelper.Contains(webResponse.responseXML, "Success", StringComparison.OrdinalIgnoreCase))
                                {
                                    connection.password = connection.passwordNew;
                                    result = WebEncode.SUCCESS;
                                }
                            }
                        }
                        else
                        {
                            result = WebEncode.UpdatePass;
                        }
                    }
                    else
                    {
                        // Any other failure discards all cookies, so the next attempt starts with
                        // no session. This also drops cookies set by the store.
                        cookieContainer = new CookieContainer();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Logs on to the store and fetches baseURL plus the given path with the resulting token,
        /// returning the reply of that last request. It requests the path, handling gateway
        /// detection and login. On a 401 it posts token requests to the advertised auth location,
        /// picks the logon method from a 300 list and sends credentials, keeping the token under
        /// the first auth location. It then exchanges that for a store token kept under baseURL
        /// plus the path. Any code other than 401 from the first request is returned at once.
        /// </summary>
        CitrixWebResponse GetAuthentication(string initalizeURLExtension, string getPost, xmlEncode xmlCode = xmlEncode.Credentials)
        {
            CitrixWebResponse webResponse = new CitrixWebResponse();
            // Every auth URL seen across the steps, in first-seen order with no duplicates. Index
            // 0 is the first location advertised by a 401 and becomes the key of the logon token.
            List<string> responseURLs = new List<string>();
            Dictionary<string, ServiceObject> serviceID = new Dictionary<string, ServiceObject>();
            HttpWebRequest httpWebRequest = null;
            string postbackReturn = "";
            string tempUrl;
            try
            {
                tempUrl = String.Copy(baseURL);
            }
            catch
            {
                tempUrl = "";
            }



            try
            {
                // Without a gateway this body runs once. After a successful gateway login the loop
                // condition holds, so the same request is sent again with the new session cookies,
                // and the break at the top ends the loop. A later call that is already authorized
                // breaks after one request.
                do
                {
                    InitializeWebRequest(out httpWebRequest, tempUrl + initalizeURLExtension, getPost, "application/vnd.citrix.requesttoken+xml");

                    if (getPost == "POST")
                    {
                        webResponse = SendPost(httpWebRequest, xmlCode, serviceID);
                        responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                    }
                    else
                    {
                        webResponse = SendGet(httpWebRequest, serviceID);
                        responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                    }


                    if (isUsingGateway && isGatewayAuthorized)
                        break;

                    if (!isUsingGateway)
                    {
                        // The gateway probe costs an extra request on every call while no gateway
                        // has been found.
                        isUsingGateway = CheckIsNetScaler();
                    }
                    if (isUsingGateway)
                    {
                        WebEncode gatewayResult = GetGatewayAuthentication(webResponse, serviceID);
                        if (gatewayResult == WebEncode.SUCCESS)
                        {
                            isGatewayAuthorized = true;
                        }
                        else
                        {
                            // A failed gateway login replaces the code with one that is not 401,
                            // so the method returns it right after the loop; UpdatePass reaches
                            // bg_DoWork this way.
                            webResponse.webCode = gatewayResult;
                        }

                    }

                } while (isUsingGateway && isGatewayAuthorized);

                if (webResponse.responseUrls.Count > 0)
                {
                    // The last auth location from a 401 becomes the next URL to post to.
                    tempUrl = webResponse.responseUrls[webResponse.responseUrls.Count - 1];
                }

                if (webResponse.webCode == WebEncode.HTTP404)
                {
                    Log.Log("Address returned 404");
                }
                // Any code other than 401, SUCCESS included, means the first request was answered
                // without a challenge, and it is returned with its reply.
                if (webResponse.webCode != WebEncode.HTTP401)
                {
                    return webResponse;
                }

                while (webResponse.webCode == WebEncode.HTTP401)
                {
                // postbackReturn remembers this round's URL, so the loop can stop when the next
                // round would post to the same URL.
                postbackReturn = tempUrl;
                //SECOND RESPONSE XML
                InitializeWebRequest(out httpWebRequest, tempUrl, "POST", "application/vnd.citrix.requesttoken+xml");
                // SendPost fills in the token request from the service map that ParseWebException
                // built for this URL's path.
                webResponse = SendPost(httpWebRequest, xmlEncode.ResourceRequest, serviceID);
                responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                tempUrl = responseURLs[responseURLs.Count - 1];

                // A 300 reply lists the logon choices, and the location containing the method's
                // marker is taken. Method 0 looks for 'CitrixAGBasic' through the gateway and
                // 'Explicit' otherwise; method 1 looks for 'Certificate' and method 2 for
                // 'Integrated'.
                if (webResponse.webCode == WebEncode.HTTP300)
                {
                    List<string> choices = xmlTemplates.parseXML(webResponse.responseXML, "choice", "location");
                    if (isUsingGateway)
                    {
                        for (int i = 0; i < choices.Count; i++)
                        {
                            if (choices[i].Contains(baseURL_IsGateway))
                            {
                                choices[i] = choices[i].Replace(baseURL_IsGateway, baseURL);
                            }
                        }
                    }
                    if (choices == null)
                        webResponse.webCode = WebEncode.HTTP400;
                    switch (connection.logonMethod)
                    {
                        case 0:
                            if (isUsingGateway)
                            {
                                tempUrl = choices.FirstOrDefault(s => s.Contains("CitrixAGBasic"));
                            }
                            else
                            {
                                tempUrl = choices.FirstOrDefault(s => s.Contains("Explicit"));
                            }
                            InitializeWebRequest(out httpWebRequest, tempUrl, "POST", "application/vnd.citrix.requesttoken+xml");
                            break;
                        case 1:
                            tempUrl = choices.FirstOrDefault(s => s.Contains("Certificate"));
                            InitializeWebRequest(out httpWebRequest, tempUrl, "POST", "application/vnd.citrix.requesttoken+xml");

                            // Attaches the certificate whose public key matches the smart card's
                            // key; when none matches, the request goes without a client
                            // certificate.
                            X509Certificate cert = AcquireSmartCardCertificate();
                            if (cert != null)
                            {
                                httpWebRequest.ClientCertificates.Add(cert);
                            }
                            break;
                        case 2:
                            tempUrl = choices.FirstOrDefault(s => s.Contains("Integrated"));
                            InitializeWebRequest(out httpWebRequest, tempUrl, "POST", "application/vnd.citrix.requesttoken+xml");
                            // Sends the Windows credentials of the current user.
                            httpWebRequest.UseDefaultCredentials = true;
                            break;
                    }

                    webResponse = SendPost(httpWebRequest, xmlEncode.ResourceRequest, serviceID);

                    responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                    //success of this result means we logged into the URL used by the other logon methods
                    if (webResponse.webCode == WebEncode.SUCCESS)
                    {
                        // logInURL is set only when the chosen logon location accepted the token
                        // request.
                        logInURL = tempUrl;
                    }
                }
                // final destination//
                if (!isUsingGateway && webResponse.webCode == WebEncode.SUCCESS)
                {
                    // Explicit logon without a gateway posts the user name and password as a form
                    // to baseURL plus the PostBack path from the reply. With no PostBack element,
                    // the form goes to the current URL.
                    if (connection.logonMethod == 0)
                    {
                        List<string> postBackList = xmlTemplates.parseXML(webResponse.responseXML, "PostBack");
                        string end;
                        if (postBackList.Count > 0)
                        {
                            end = postBackList[0];
                            tempUrl = baseURL + end;
                        }

                        InitializeWebRequest(out httpWebRequest, tempUrl, "POST", "application/vnd.citrix.requesttoken+xml");
                        // The form needs its own content type, which overrides the token request
                        // type set just above.
                        httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                        // A reply asking for a password change comes back as UpdatePass with
                        // passwordPostBack set. That skips the token steps below and is returned
                        // to the caller.
                        webResponse = SendPost(httpWebRequest, xmlEncode.Credentials, serviceID);

                        responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                        //receiving an update password request is not an error.  The calling function will respond
                        //accordingly
                        tempUrl = responseURLs[responseURLs.Count - 1];
                    }
                }

                if (webResponse.webCode == WebEncode.SUCCESS)
                {
                    // authToken retrieval from XML
                    List<string> tokens = xmlTemplates.parseXML(webResponse.responseXML, "token");
                    // The first token element is the logon token. Without one the logon counts as
                    // rejected (NoAuthToken), which makes bg_DoWork prompt again for explicit
                    // logon.
                    if (tokens.Count > 0)
                    {
                        if (!authTokens.Keys.Contains(responseURLs[0]))
                        {
                            authTokens.Add(responseURLs[0], tokens[0]);
                        }
                        webResponse.webCode = WebEncode.SUCCESS;
                    }
                    else
                    {
                        Log.Log("Credentials not accepted");
                        webResponse.webCode = WebEncode.NoAuthToken;
                    }
                }
                else if((webResponse.webCode == WebEncode.HTTP401 && connection.logonMethod==1) || connection.logonMethod == 2)
                {
                    // For certificate logon still at 401, and always for integrated logon, the
                    // next round posts to the newest auth location. The round ends when that URL
                    // equals the one just used.
                    tempUrl = responseURLs[responseURLs.Count - 1];
                }
                // end result XML parsing
                if (postbackReturn == tempUrl)
                    break;
                }

                if (webResponse.webCode == WebEncode.SUCCESS)
                {
                    // Exchanges the logon token for a store token by posting a token request to
                    // the first auth location, with the logon token in the Authorization header.
                    InitializeWebRequest(out httpWebRequest, responseURLs[0], "POST", "application/vnd.citrix.requesttoken+xml");
                    httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + authTokens[responseURLs[0]]);
                    webResponse = SendPost(httpWebRequest, xmlEncode.ResourceRequest, serviceID);

                    responseURLs = responseURLs.Union(webResponse.responseUrls).ToList();
                    tempUrl = responseURLs[responseURLs.Count - 1];
                    xmlTemplates.parseXML(webResponse.responseXML, "token");

                    if (webResponse.webCode == WebEncode.SUCCESS)
                    {
                        //authToken verification
                        List<string> tokens = xmlTemplates.parseXML(webResponse.responseXML, "token");
                        if (tokens.Count > 0)
                        {
                            // Stored under the full store URL; GetResourceAuthentication reads it
                            // back under the same key.
                            if (!authTokens.Keys.Contains(baseURL + initalizeURLExtension))
                            {
                                authTokens.Add(baseURL + initalizeURLExtension, tokens[0]);
                            }
                            webResponse.webCode = WebEncode.SUCCESS;
                        }
                        else
                        {
                            Log.Log("Error turning in token for " + initalizeURLExtension + " request");
                            webResponse.webCode = WebEncode.NoAuthToken;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere above is logged, and the code last set is kept.
                Log.Log("Exception: " + ex.Message);
            }


            //initializestore
            if (webResponse.webCode == WebEncode.SUCCESS)
            {
                try
                {
                    // Set to AUTHFAILED first, so a missing store token or a failed request leaves
                    // a failure rather than the earlier SUCCESS.
                    webResponse.webCode = WebEncode.AUTHFAILED;
                    InitializeWebRequest(out httpWebRequest, baseURL + initalizeURLExtension, "GET", "application/vnd.citrix.requesttoken+xml");
                    // A missing store token makes the dictionary lookup throw, and the catch
                    // reports AUTHFAILED.
                    httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + authTokens[baseURL + initalizeURLExtension]);
                    if (getPost == "POST")
                    {
                        webResponse = SendPost(httpWebRequest, xmlCode, serviceID);
                    }
                    else
                    {
                        // A GET is rebuilt without a content type before it is sent; the request
                        // built just above is not used.
                        InitializeWebRequest(out httpWebRequest, baseURL + initalizeURLExtension, "GET", null);
                        httpWebRequest.Headers.Add("Authorization", "CitrixAuth " + authTokens[baseURL + initalizeURLExtension]);
                        webResponse = SendGet(httpWebRequest, serviceID);
                    }
                }
                catch
                {
                    webResponse.webCode = WebEncode.AUTHFAILED;
                }
            }

            return webResponse;
        }
        /// <summary>
        /// Sends a built GET and sorts the body by Content-Type: types containing 'image' go to
        /// responseBytes, and everything else is read as UTF-8 text into responseXML.
        /// HttpWebRequest throws WebException for error statuses, so those and transport failures
        /// go to ParseWebException, which sets the code. Other exceptions reach the caller.
        /// </summary>
        private CitrixWebResponse SendGet( HttpWebRequest httpWebRequest, Dictionary<string, ServiceObject> serviceID = null)
        {
            HttpWebResponse httpWebResponse = null;
            CitrixWebResponse result = new CitrixWebResponse();
            string url = httpWebRequest.RequestUri.ToString();

            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (httpWebResponse.ContentType.IndexOf("image") != -1)
                {
                    using (Stream receiveStream = httpWebResponse.GetResponseStream())
                    {
                        using (MemoryStream memStream = new System.IO.MemoryStream())
                        {
                            receiveStream.CopyTo(memStream);
                            result.responseBytes = new byte[memStream.Length];
                            result.responseBytes = memStream.ToArray();
                            memStream.Close();
                        }
                        receiveStream.Close();

                    }
                }
                else
                {
                    using (Stream receiveStream = httpWebResponse.GetResponseStream())
                    {
                        StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
                        result.responseXML = readStream.ReadToEnd();
                        receiveStream.Close();
                    }
                }

                // The log text is built from the live response, and GetResponseData closes it
                // there; the Close in the finally block is then a second call on a closed
                // response.
                result.responseText = GetResponseData(httpWebResponse, httpWebRequest, "", result.responseXML);
                result.webCode = WebEncode.SUCCESS;
            }
            catch (WebException webEx)
            {
                result.webEx = webEx;
                ParseWebException(result, httpWebResponse, httpWebRequest, serviceID);
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
            return result;
        }
        //Parses the base citrix address and return if.  Used to identify and map the storefront resource access
        //url's when they're passed back by a citrix gateway.  The gateway and internal Citrix urls are different.
        private string ParseBaseAddress(string address)
        {
            string returnValue = "";
            if (!String.IsNullOrEmpty(address))
            {
                string extension = "";
                // break down https or http.  Use protocal extension and remove https/http if there to search for prefix.
                if (address.Contains("https://"))
                {
                    extension = "https://";
                    address = address.Substring(8,address.Length-8);
                }
                else if (address.Contains("http://"))
                {
                    extension = "http://";
                    address = address.Substring(7, address.Length - 7);
                }
                int index = address.IndexOf('/');
                address = address.Substring(0, index);
                returnValue = extension + address;
            }
            return returnValue;
        }
 
        /// <summary>
        /// Turns a WebException into a WebEncode code. For a 401 it also reads the challenge
        /// header: the auth location goes to responseUrls, and the realm with the serviceroot-hint
        /// path goes into serviceID under the location's path. It then reads any error body into
        /// responseXML and writes the log text.
        /// </summary>
        private void ParseWebException(CitrixWebResponse response, HttpWebResponse httpWebResponse, HttpWebRequest httpWebRequest, Dictionary<string, ServiceObject> serviceID, string xmlSource = "")
        {
            string authURL = "";
            string serviceRootHint = "";
            string webExceptionText = response.webEx.Message;
            // Status is found by looking for the code digits in the message text, so the checks
            // run in order 401, 403, unresolved host, 300, 500. Any other failure, such as a
            // timeout, a refused connection, a 404 or a 502, is HTTP400.
            if (webExceptionText.IndexOf(@"401") != -1)
            {
                // The whole header collection is searched as one string, so the first
                // 'serviceroot-hint="', 'locations=' and 'realm' anywhere in it are the ones used.
                string responseHeaders = response.webEx.Response.Headers.ToString();
                int index;
                string tempString = "";

                //get performed when base authentication fails
                index = responseHeaders.IndexOf(@"serviceroot-hint=""");
                if (index != -1)
                {
                    // Takes the text between the quotes after serviceroot-hint, so
                    // serviceroot-hint="B/Citrix/Store" gives B/Citrix/Store. Behind a gateway
                    // this sets the internal base when none is known yet.
                    tempString = responseHeaders.Substring(index, responseHeaders.Length - index);
                    tempString = tempString.Substring(@"serviceroot-hint=""".Length, tempString.Length - @"serviceroot-hint=""".Length);
                    index = tempString.IndexOf('"');
                    tempString = tempString.Substring(0, index);
                    serviceRootHint = tempString;

                    if (isUsingGateway && String.IsNullOrEmpty(baseURL_IsGateway))
                    {
                        tempString = ParseBaseAddress(tempString);
                        baseURL_IsGateway = tempString;
                    }
                }

                //parse for the location to add to the response XML
                index = responseHeaders.IndexOf(@"locations=");
                if (index != -1)
                {
                    // Skips 'locations="' and reads up to the next quote. Behind a gateway, the
                    // location is rebased onto baseURL before it is recorded.
                    authURL = responseHeaders.Substring(index + @"locations=""".Length);
                    index = authURL.IndexOf('"');
                    authURL = authURL.Substring(0, index);
                    if (isUsingGateway)
                    {
                        if (authURL.Contains(baseURL_IsGateway))
                        {
                            authURL = authURL.Replace(baseURL_IsGateway, baseURL);
                        }
                    }
                    response.responseUrls.Add(authURL);
                }

                index = responseHeaders.IndexOf(@"realm");
                if (index != -1)
                {
                    tempString = responseHeaders.Substring(index + @"realm=""".Length);
                    index = tempString.IndexOf('"');
                    tempString = tempString.Substring(0, index);
                    // The map key is the location's path, and the value holds the realm plus the
                    // hint path. With baseURL B, locations="B/auth/v1/token", realm="R" and hint
                    // B/Citrix/Store, the entry maps '/auth/v1/token' to (R, '/Citrix/Store').
                    // Behind a gateway the hint is cut by the internal base, since it was not
                    // rebased.
                    string serviceurlString = authURL.Substring(baseURL.Length);
                    if (isUsingGateway)
                    {
                        serviceRootHint = serviceRootHint.Substring(baseURL_IsGateway.Length);
                    }
                    else
                    {
                        serviceRootHint = serviceRootHint.Substring(baseURL.Length);
                    }
                                            
                    // When a key already exists, compared without regard to case, its first entry
                    // is kept.
                    bool add = false;
                    foreach (KeyValuePair<string, ServiceObject> kvp in serviceID)
                    {
                        //we don't care about the value, just that the key doesn't already exist, else we just 
                        //overwrite it
                        if (String.Equals(kvp.Key, serviceurlString, StringComparison.OrdinalIgnoreCase))
                        {
                            add = true;
                            break;
                        }
                    }
                    if (!add)
                    {
                        serviceID.Add(serviceurlString, new ServiceObject(tempString, serviceRootHint));
                    }
                    // The realm is remembered even when no entry was added, for SendPost's
                    // fallback.
                    lastKnownServiceID = tempString;
                }
                response.webCode = WebEncode.HTTP401;
            }
            else if (response.webEx.Message.IndexOf(@"403") != -1)
            {
                response.webCode = WebEncode.HTTP403;
            }
            else if (response.webEx.Message.IndexOf(@"could not be resolved") != -1)
            {
                response.webCode = WebEncode.HTTP404;
            }
            else if (response.webEx.Message.IndexOf("300") != -1)
            {
                response.webCode = WebEncode.HTTP300;
            }
            else if (response.webEx.Message.IndexOf("500") != -1)
            {
                response.webCode = WebEncode.HTTP500;
            }
            else
            {
                response.webCode = WebEncode.HTTP400;
            }
                
            // Error bodies are read too, so callers can search an error page the same way as a
            // normal reply.
            if(response.webEx.Response != null)
            { 
                using (Stream receiveStream = response.webEx.Response.GetResponseStream())
                {
                    StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
                    response.responseXML = readStream.ReadToEnd();
                    receiveStream.Close();
                }
                response.webEx.Response.Close();
            }
                 // The post body is passed in, so a failed post is logged with its body after
                 // RedactPass.
                 response.responseText = GetResponseData(response.webEx, httpWebRequest, xmlSource, response.responseXML);

                 if (httpWebResponse != null)
                    httpWebResponse.Close();
        }

        /// <summary>
        /// Builds the body for the given xmlEncode kind from the profile, posts it, reads the reply
        /// as UTF-8 text and sets the code. Credentials and CredentialsUpdate replies are also
        /// checked for a password-change request, and a successful change is confirmed here with a
        /// nested post. Stored passwords are decrypted only while the body is built. An unlisted
        /// kind sends the text 'None'.
        /// </summary>
        CitrixWebResponse SendPost(HttpWebRequest httpWebRequest, xmlEncode xmlFunction, Dictionary<string, ServiceObject> serviceID)
        {
            CitrixWebResponse webResponse = new CitrixWebResponse();
            HttpWebResponse httpWebResponse = null;
            string xml = "";
            string authURLString = httpWebRequest.RequestUri.ToString();
            string serviceURL = "";
            string serviceroothint = "";
            

            try
            {
                if (xmlFunction == xmlEncode.ResourceRequest)
                {
                    // The token request is described by the service map entry for this URL's path,
                    // which is the URL minus baseURL. The hint path is put back onto the internal
                    // gateway base or onto baseURL. A missing key jumps to the fallback below.
                    ServiceObject serviceObject = serviceID[authURLString.Substring(baseURL.Length)];
                    if (serviceObject != null &&
                        !String.IsNullOrEmpty(serviceObject.serviceUrl) &&
                           !String.IsNullOrEmpty(serviceObject.serviceID))
                    {
                        if (isUsingGateway)
                        {
                            serviceURL = baseURL_IsGateway + serviceObject.serviceUrl;
                        }
                        else           
                        {
                            serviceURL = baseURL + serviceObject.serviceUrl;
                        }
                        serviceroothint = serviceObject.serviceID;
                    }
                    xml = xmlTemplates.GetResourceRequest(serviceroothint, serviceURL, connection.clientName, "", "01:00:00", "1.0", "utf-8", "http://citrix.com/delivery-services/1-0/auth/requesttoken");
                }
                else if(xmlFunction == xmlEncode.CredentialsNetScaler)
                {
                    if (!string.IsNullOrEmpty(connection.password))
                    {
                        xml = xmlTemplates.GetCredentialsNetScaler(connection.username, aes.Decrypt(connection.password), connection.domain);
                    }
                    else
                    {
                        xml = xmlTemplates.GetCredentialsNetScaler(connection.username, "", connection.domain);
                    }
                }
                else if (xmlFunction == xmlEncode.CredentialsUpdateNetScaler)
                {
                    if (!string.IsNullOrEmpty(connection.passwordNew))
                    {
                        xml = xmlTemplates.GetCredentialsUpdateNetScaler(aes.Decrypt(connection.passwordNew));
                    }
                    else
                    {
                        xml = xmlTemplates.GetCredentialsUpdateNetScaler("");
                    }
                }
                else if (xmlFunction == xmlEncode.Credentials)
                {
                    if (!String.IsNullOrWhiteSpace(connection.password))
                    {
                        xml = xmlTemplates.GetCredentials(connection.username, aes.Decrypt(connection.password), connection.domain);
                    }
                    else
                    {
                        xml = xmlTemplates.GetCredentials(connection.username, "", connection.domain);
                    }
                }
                else if (xmlFunction == xmlEncode.CredentialsUpdate)
                {
                    if (!String.IsNullOrWhiteSpace(connection.password) && !String.IsNullOrWhiteSpace(connection.passwordNew))
                    {
                        xml = xmlTemplates.GetCredentialsUpdate(aes.Decrypt(connection.password), aes.Decrypt(connection.passwordNew), aes.Decrypt(connection.passwordNew));
                    }
                    else
                    {
                        xml = xmlTemplates.GetCredentialsUpdate("", "", "");
                    }
                }
                else if (xmlFunction == xmlEncode.CredentialsUpdateConfirmation)
                {
                    xml = xmlTemplates.GetCredentialsUpdateConfirmation();
                }
                else if (xmlFunction == xmlEncode.LaunchParams)
                {
                    xml = xmlTemplates.GetLaunchParams(connection.clientName);
                }
                else if (xmlFunction == xmlEncode.Disconnect)
                {
                    xml = xmlTemplates.GetDisconnectParams(connection.clientName);
                }
                else
                {
                    xml = "None";
                }
            }
            catch(KeyNotFoundException missing)
            {
                // Fallback for a URL with no map entry: the first entry's key becomes the service
                // URL and the last realm becomes the service. With an empty map the body stays
                // empty.
                if (serviceID != null && serviceID.Count > 0)
                {
                    if (isUsingGateway)
                    {
                        serviceURL = baseURL_IsGateway + serviceID.ElementAt(0).Key;
                    }
                    else
                    {
                        serviceURL = baseURL + serviceID.ElementAt(0).Key;
                    }
 
                    xml = xmlTemplates.GetResourceRequest(lastKnownServiceID, serviceURL, connection.clientName, "", "01:00:00", "1.0", "utf-8", "http://citrix.com/delivery-services/1-0/auth/requesttoken");
                }
            }

            byte[] data = Encoding.UTF8.GetBytes(xml);

            try
            {
                // The body is written before GetResponse. The request stream is closed only after
                // the reply has been read and logged.
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream receiveStream = httpWebResponse.GetResponseStream())
                {
                    StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
                    webResponse.responseXML = readStream.ReadToEnd();
                    receiveStream.Close();
                }

                // Password-change posts are logged as "Private post" so old and new passwords
                // never reach the log. Other bodies go through RedactPass. The replies to token,
                // logon and launch posts carry tokens or the logon ticket and are logged as
                // "Private reply".
                string logReply = xmlFunction == xmlEncode.ResourceRequest || xmlFunction == xmlEncode.Credentials ||
                    xmlFunction == xmlEncode.LaunchParams ? "Private reply" : webResponse.responseXML;
                if (xmlFunction == xmlEncode.CredentialsUpdate ||
                    xmlFunction == xmlEncode.CredentialsUpdateNetScaler ||
                    xmlFunction == xmlEncode.CredentialsUpdateConfirmation)
                {
                    webResponse.responseText = GetResponseData(httpWebResponse, httpWebRequest, xml, webResponse.responseXML, true);
                }
                else
                webResponse.responseText = GetResponseData(httpWebResponse, httpWebRequest, xml, logReply);


                requestStream.Close();
                // A credentials reply whose Result is update-credentials, in any case, sets
                // UpdatePass and saves the PostBack path. Any other reply keeps the default
                // SUCCESS code.
                if (xmlFunction == xmlEncode.Credentials)
                {
                    try
                    {
                        string result = xmlTemplates.parseXMLSingle(webResponse.responseXML, "Result", "");
                        if (!string.IsNullOrEmpty(result) && string.Equals(result, "update-credentials", StringComparison.OrdinalIgnoreCase))
                        {
                            passwordPostBack = xmlTemplates.parseXMLSingle(webResponse.responseXML, "PostBack", "");
                            webResponse.webCode = WebEncode.UpdatePass;
                            //Handle update password restriction
                        }
                    }
                    catch
                    {
                    }
                }
                else if (xmlFunction == xmlEncode.CredentialsUpdate)
                {
                    // A change reply with Status success either asks for another change, when
                    // Result is exactly 'update-credentials', or is confirmed by posting to its
                    // PostBack path. After the confirmation, its response replaces this one and
                    // the new password becomes the profile password. A Status other than success
                    // keeps the default SUCCESS code.
                    string status = xmlTemplates.parseXMLSingle(webResponse.responseXML, "Status", "");

                    if (!string.IsNullOrEmpty(status) && string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
                    {
                        status = xmlTemplates.parseXMLSingle(webResponse.responseXML, "Result", "");

                        if (!string.IsNullOrEmpty(status) && string.Equals(status, "update-credentials"))
                        {
                            webResponse.webCode = WebEncode.UpdatePass;
                        }
                        else
                        {                            
                            status = xmlTemplates.parseXMLSingle(webResponse.responseXML, "PostBack", "");
                            InitializeWebRequest(out httpWebRequest, baseURL + status, "POST", "application/x-www-form-urlencoded");
                            webResponse = SendPost(httpWebRequest, xmlEncode.CredentialsUpdateConfirmation, serviceID);
                            connection.password = connection.passwordNew;
                        }
                    }
                }
                else
                {
                    // Every other kind counts as SUCCESS once any reply arrives; the caller judges
                    // its content.
                    webResponse.webCode = WebEncode.SUCCESS;
                }
            }
            catch (WebException webEx)
            {
                
                // A WebException from writing the body or reading the reply also lands here.
                // ParseWebException then reads the error body and logs the sent body.
                webResponse.webEx = webEx;
                ParseWebException(webResponse, httpWebResponse, httpWebRequest, serviceID, xml);
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
            
            return webResponse;
        }
        /// <summary>
        /// Formats one request and its reply for the log at level 3 and returns the same text as
        /// responseText. Authorization and cookie header values are masked by HeadersForLog. The
        /// sent body is replaced by 'Private post' when hideXML is set and otherwise passed through
        /// RedactPass, and the reply text is logged exactly as the caller passes it. The response
        /// is closed here.
        /// </summary>
        string GetResponseData(HttpWebResponse httpWebResponse, HttpWebRequest httpWebRequest, string xmlSource = "", string xmlReturn = "",  bool hideXML = false)
        {
            String data = "";

            data += "\r\n<-------------Request------------->\r\n";
            data += httpWebRequest.RequestUri.ToString() + Environment.NewLine;
            data += HeadersForLog(httpWebRequest.Headers);
            data += httpWebRequest.Method.ToString();

            if (hideXML)
                xmlSource = "Private post";
            else
                xmlSource = RedactPass(xmlSource);

            data += "\n" + xmlSource + "\n";

            data += "\r\n<-------------Response-------------->\r\n";
            data += HeadersForLog(httpWebResponse.Headers);
            data += httpWebResponse.ContentType.ToString();
            data += httpWebResponse.ContentLength.ToString();
            data += httpWebResponse.Method.ToString();
            data += httpWebResponse.StatusCode.ToString();
            data += httpWebResponse.LastModified.ToString();
            data += httpWebResponse.ProtocolVersion.ToString();
            data += httpWebResponse.Server.ToString();
            data += httpWebResponse.ContentEncoding.ToString();
            if (httpWebResponse != null)
                httpWebResponse.Close();

            data += "\n" + (xmlReturn) + "\n";
            Log.Log(data, 3);


            return data;
        }
        /// <summary>
        /// Builds the log text for a failed exchange. The sent body always goes through RedactPass,
        /// and the status, headers and content type of the error reply appear only when the
        /// exception carries a response.
        /// </summary>
        string GetResponseData(WebException httpWebResponse, HttpWebRequest httpWebRequest, string xmlSource ="", string xmlReturn = "")
        {
            String data = "";

            data += "\r\n<-------------Request------------->\r\n";
            data += httpWebRequest.RequestUri.ToString() + Environment.NewLine;
            data += HeadersForLog(httpWebRequest.Headers);
            data += httpWebRequest.Method.ToString();

            xmlSource = RedactPass(xmlSource);
           
            data += "\n" + xmlSource + "\n";

            data += "\r\n<-------------Response-------------->\r\n";
            data += httpWebResponse.Message;
            if (httpWebResponse.Response != null)
            {
                data += httpWebResponse.Status;
                data += "\n";
                data += HeadersForLog(httpWebResponse.Response.Headers);
                data += httpWebResponse.Response.ContentType.ToString();
                data += httpWebResponse.Response.ContentLength.ToString();
            }

            data += "\n" + xmlReturn + "\n";
            Log.Log(data, 3);


            return data;
        }
        //lists headers for the log without authorization tokens or session cookies
        string HeadersForLog(WebHeaderCollection headers)
        {
            // Lists each header as 'name: value', shows Authorization, Cookie and Set-Cookie (in
            // any case) as 'Private', and ends with a blank line.
            String data = "";
            foreach (string key in headers.AllKeys)
            {
                if (String.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(key, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
                    data += key + ": Private\r\n";
                else
                    data += key + ": " + headers[key] + "\r\n";
            }
            data += "\r\n";
            return data;
        }
        void InitializeWebRequest(out HttpWebRequest httpWebRequest, string URL, string getPost,String contentType)
        {
            try
            {
                Uri storeFrontURI = new Uri(URL);
                httpWebRequest = (HttpWebRequest)WebRequest.Create(storeFrontURI);
                httpWebRequest.Headers.Add("clientname", connection.clientName);
                httpWebRequest.UserAgent = "CitrixReceiver " + connection.userAgent;
                httpWebRequest.Accept = @"*/*";
                if (isUsingGateway)
                {
                    httpWebRequest.Headers.Add("X-Citrix-Gateway", baseURL);
                }
                // Only 'post', in any case, makes a POST; 'Get', 'GET' or any other text makes a
                // GET.
                if (getPost.ToLower() == "post")
                {
                    httpWebRequest.Method = "POST";
                }
                else
                {
                    httpWebRequest.Method = "GET";
                }

                httpWebRequest.ContentType = contentType;
                httpWebRequest.CookieContainer = cookieContainer;
                httpWebRequest.KeepAlive = true;
                try
                {
                    // The profile timeout is in seconds, so 30 gives 30000 ms. A value the
                    // property rejects, such as -5 giving -5000, falls back to 60000 ms.
                    httpWebRequest.Timeout = connection.timeout * 1000;
                }
                catch
                {
                    httpWebRequest.Timeout = 60000;
                }
            }
            catch (Exception e)
            {
                Uri storeFrontURI = new Uri("http://URLERROR/");
                httpWebRequest = (HttpWebRequest)WebRequest.Create(storeFrontURI);
            }
        }
        #endregion

        #region getters
        /// <summary>
        /// Returns the connector's own list, not a copy.
        /// </summary>
        public List<string> GetLog()
        {
            return this.webLog;
        }
        /// <summary>
        /// Returns the live list. A connect in progress clears and refills it, and
        /// CheckResourcesICA removes entries, so iterating it during a connect can see it change.
        /// </summary>
        public List<CitrixResource> GetResourcesList()
        {
            return this.resources;
        }
        #endregion

        /// <summary>
        /// Acquires the mounted smart card certificate.
        /// </summary>
        /// <returns>An X509 <see cref="X509Certificate"/>.</returns>
        private X509Certificate AcquireSmartCardCertificate()
        {
            // Acquire smart card certificate
            CspParameters cspParameters = new CspParameters(1, "Microsoft Base Smart Card Crypto Provider");

            // Opens the smart card provider's default key container and exports its public half as
            // XML. It then returns the first certificate in the current user's personal store that
            // has the same public key and a private key. No match gives null. A provider that
            // cannot open a card throws a CryptographicException, which reaches
            // GetAuthentication's catch.
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParameters);

            string publicKey = rsaProvider.ToXmlString(false);
            X509Store certificateStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw instead of creating the store when it does not
            // exist.
            certificateStore.Open(OpenFlags.OpenExistingOnly);

            foreach (X509Certificate2 certificate in certificateStore.Certificates)
            {
                if (certificate.PublicKey.Key.ToXmlString(false) == publicKey && certificate.HasPrivateKey)
                {
                    return certificate;
                }
            }

            return null;
        }
    }
}
