/*
 * Holds a call's result; Successful is true only while ErrorMessage is null, whatever StatusCode
 * says.
 */
using System.Net;

namespace RenlaVik.Models
{
    public class APIResponse
    {
        public bool Successful
        {
            get { return this.ErrorMessage == null; }
        }

        public string ErrorMessage { get; set; }

        public string Response { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
