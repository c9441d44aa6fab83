/*
 * Web API controller for the embedded HTTP server. It answers GET /getkey/{ac} by looking up the
 * hex string stored for that code and returning it as raw bytes; a missing, blank or malformed
 * value gives an empty binary response.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SMP_WINDOWS;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Modules;

namespace SHIELD.hls
{
    public class WebServicesController : WebApiController
    {
        public WebServicesController(IHttpContext context) : base(context)
        {
        }

        [Obfuscation(Exclude = true)]
        [WebApiHandler(Constants.HttpVerbs.Get, "/getkey/{ac}")]
        public Task<bool> GetKey(string ac)
        {
            byte[] subsKey;
            
            try
            {
                var cr = DB_Helper.getInstance().getSecurityKeyByLicese(ac);
               
                // A blank or missing lookup is turned into an exception so that the catch below
                // returns an empty body.
                if (string.IsNullOrWhiteSpace(cr))
                    throw new Exception("Request failed");
                var keyAsHex = cr;
                
                // Each pair of hex characters becomes one byte; for example "0aff" gives {0x0A,
                // 0xFF}. Length / 2 drops a trailing odd character, and a non-hex pair throws,
                // which leads to the empty response.
                subsKey = Enumerable.Range(0, keyAsHex.Length / 2)
                    .Select(x => Convert.ToByte(keyAsHex.Substring(x * 2, 2), 16))
                    .ToArray();
                
                return this.BinaryResponseAsync(new MemoryStream(subsKey));
            }
            catch (Exception)
            {
                return this.BinaryResponseAsync(new MemoryStream());
            }
        }
    
    }
}
