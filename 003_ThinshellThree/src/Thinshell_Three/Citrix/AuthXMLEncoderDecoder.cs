/*
 * Declares enums for a logging level, web request outcomes, the kinds of XML payload encoded, and
 * a connection decision.
 */
using CShellApp;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Management;
using System.Windows;

namespace Thinshell_Three.Citrix
{
    public enum logLevel { NoLogging = 0, Errors, WarningsErrors, Everything }

    public enum WebEncode
    {
        /// <summary>
        /// Values are implicit ordinals, so SUCCESS is 0 and HTTP401 is 1, not the HTTP status
        /// number.
        /// </summary>
        SUCCESS, HTTP401, HTTP404, HTTP403, HTTP400, HTTP300, HTTP500, NoAuthToken, AUTHFAILED,
        UpdatePass, UpdateFailed
    };

    // Types of XML we encode
    public enum xmlEncode
    {
        ResourceRequest, Credentials, LaunchParams, Disconnect, CredentialsNetScaler, CredentialsUpdate,
        CredentialsUpdateConfirmation, CredentialsUpdateNetScaler
    }

    public enum CitrixConnect { NoConnect, Connect, Retry, UpdatePass }
}
