/*
 * Holds an HTTP response's body, status code and error code, each set once by the constructor and
 * read-only afterward.
 */
using System.Net;
namespace EvnoVel
{
	public class Response
	{
		public string Body { get; }
		public HttpStatusCode StatusCode { get; }
        public string ErrorCode { get; }

        public Response(string body, HttpStatusCode statusCode, string errorCode)
		{
			this.Body = body;
			this.StatusCode = statusCode;
            this.ErrorCode = errorCode;
		}
	}
}
