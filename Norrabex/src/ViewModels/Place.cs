/*
 * Builds a place from a place-details JSON reply, reading name and coordinates under "result" and
 * keeping the whole reply as text in Raw.
 */
using Newtonsoft.Json.Linq;

namespace Norrabex.ViewModels
{
    public class Place
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Raw { get; set; }

        /// <summary>
        /// A missing result, geometry or location key makes the chained indexing fail with an
        /// exception.
        /// </summary>
        public Place(JObject jsonObject)
        {
            Name = (string)jsonObject["result"]["name"];
            Latitude = (double)jsonObject["result"]["geometry"]["location"]["lat"];
            Longitude = (double)jsonObject["result"]["geometry"]["location"]["lng"];
            Raw = jsonObject.ToString();
        }
    }
}
