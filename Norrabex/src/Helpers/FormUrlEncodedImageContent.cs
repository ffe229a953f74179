using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Norrabex.Helpers
{
    /// <summary>
    /// A form post like FormUrlEncodedContent that also takes values too long for it, such as a
    /// base64 image.
    /// </summary>
    public class FormUrlEncodedImageContent : ByteArrayContent
    {
        public FormUrlEncodedImageContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
            : base(Encode(nameValueCollection))
        {
            Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        static byte[] Encode(IEnumerable<KeyValuePair<string, string>> values)
        {
            return Encoding.ASCII.GetBytes(string.Join("&", values.Select(v =>
                WebUtility.UrlEncode(v.Key ?? string.Empty) + "=" + WebUtility.UrlEncode(v.Value ?? string.Empty))));
        }
    }
}
