/*
 * Uniform envelope that every controller action returns inside a 200 OK: Exito marks success,
 * Message carries user-facing text, Values holds the payload and Error holds an exception or other
 * detail. Each of the two factories fills only the field that matches its outcome.
 */
using System.Web;

namespace CloudJourneyApi.Code
{
    public class ResponseOperation
    {
        public string Message { get; set; }
        public bool Exito { get; set; }
        public object Values { get; set; }
        public object Tag { get; set; }
        public object Error { get; set; }

        public ResponseOperation() { }
        public ResponseOperation(string message, bool exito, object values = null, object error = null)
        {
            this.Message = message;
            this.Exito = exito;
            this.Values = values;
            this.Error = error;
        }

        public static ResponseOperation GetExitoResponse(string message, object value = null)
        {
            return new ResponseOperation(message, true, values: value);
        }

        public static ResponseOperation GetErrorResponse(string message, object error = null)
        {
            return new ResponseOperation(message, false, error: error);
        }
    }
}
