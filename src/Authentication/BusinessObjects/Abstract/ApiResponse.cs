/*
 * Envelope each user endpoint returns: code, its configured message, optional JSON payload.
 */
using Newtonsoft.Json.Linq;

namespace Authentication.BusinessObjects.Abstract
{
    public class ApiResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public JObject Response { get; set; }
    }
}
