/*
 * Describes one outgoing HTTP call: endpoint, RestSharp Method, content type, body text and user
 * id.
 */
using RestSharp;
using System.Net;
using System.Net.Security;

using RenlaVik.Helpers;

namespace RenlaVik.Models
{
    public class APIRequest
    {
        public string EndPoint { get; set; }
        public Method Method { get; set; }
        public string ContentType { get; set; }
        public string PostData { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// The field initializer reads PreferencesHelper.APITimeOutMilliSeconds each time an
        /// instance is constructed.
        /// </summary>
        public int Timeout { get; set; } = PreferencesHelper.APITimeOutMilliSeconds;
    }
}
