/*
 * Fetches route directions from the Google Directions service in XML form and converts each leg
 * into a Directions object with numbered steps. The request maps the routing mode to a travel mode
 * and a transit mode, downloads through the injected network service's HttpClient, and returns
 * null when nothing is received. Step geometry arrives as encoded polyline strings, which
 * DecodePolylinePoints turns back into Geodetic points. EncodePolylinePoints performs the reverse
 * encoding from a list of points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    public class GoogleRouteProviderService : IRouteProviderService
    {
        #region Members

        /// <summary>
        /// Supplies a fresh HttpClient for each request; the client is disposed when the request
        /// finishes.
        /// </summary>
        private readonly INetworkService _networkService;

        #endregion

        #region Constructors

        public GoogleRouteProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        #endregion

        #region Public Methods

        public async Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            Directions directions = null;

            // Invariant culture keeps the decimal point as a dot, so the comma between latitude
            // and longitude stays unambiguous.
            string strOrigin = origin.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + "," + origin.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture);
            string strDestination = destination.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + "," + destination.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture);

            string strMode = "driving";
            // transit_mode is always sent. It is bus unless Rail is requested, and Rail also
            // switches the travel mode to transit.
            string transitMode = "bus";
            switch (routingMode)
            {
                case RoutingMode.Rail:
                    strMode = "transit";
                    transitMode = "rail";
                    break;
                case RoutingMode.Walking:
                    strMode = "walking";
                    break;
            }

            string result = string.Empty;
            // A failed request is swallowed, leaving result empty so the check below returns null.
            try
            {
                using (HttpClient client = _networkService.GetHttpClient())
                {

                    string url = string.Format("https://maps.googleapis.com/maps/api/directions/xml?origin={0}&destination={1}&language=en&mode={2}&transit_mode={3}&key={4}", strOrigin, strDestination, strMode, transitMode, APIKeyHelper.GoogleAPIKey);
                    result = await client.GetStringAsync(url);
                }
            }
            catch
            { }

            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            // The resolver is cleared before InnerXml is assigned, so the reply is parsed without
            // an XmlResolver. Malformed XML throws to the caller because this parse is outside any
            // try block.
            XmlDocument xmlDoc = new XmlDocument() { XmlResolver = null, InnerXml = result };
            if (xmlDoc.HasChildNodes)
            {
                XmlNode routeNode = xmlDoc.SelectSingleNode("DirectionsResponse");
                if (routeNode != null)
                {
                    // A missing status node, or any status other than OK, leaves directions null.
                    if (routeNode.SelectSingleNode("status")?.InnerText.Equals("OK") == true)
                    {
                        // Each leg builds its own step list numbered from 1 and then replaces
                        // directions, so with several legs only the last one is returned.
                        foreach (XmlNode route in routeNode.SelectNodes("route/leg"))
                        {
                            int count = 1;

                            XmlNodeList stepNodes = route.SelectNodes("step");

                            var steps = new List<DirectionStep>();

                            foreach (XmlNode stepNode in stepNodes)
                            {
                                // Each step must have start_location, end_location, polyline,
                                // html_instructions, duration and distance nodes, because their
                                // InnerText is read without a null check; only maneuver may be
                                // absent. The regex strips tags, turning "Turn <b>left</b>" into
                                // "Turn left".
                                steps.Add(new DirectionStep(count++, string.Join(",", new string[] { stepNode.SelectSingleNode("start_location/lat").InnerText, stepNode.SelectSingleNode("start_location/lng").InnerText }), string.Join(",", new string[] { stepNode.SelectSingleNode("end_location/lat").InnerText, stepNode.SelectSingleNode("end_location/lng").InnerText }), DecodePolylinePoints(stepNode.SelectSingleNode("polyline/points").InnerText.Trim()), Regex.Replace(stepNode.SelectSingleNode("html_instructions").InnerText, "<[^<]+?>", ""), stepNode.SelectSingleNode("duration/value").InnerText, stepNode.SelectSingleNode("distance/value").InnerText, stepNode.SelectSingleNode("maneuver")?.InnerText));
                            }

                            // Addresses, duration and distance are read with null-conditional
                            // access and may be null. Duration and distance are passed on as raw
                            // text values.
                            directions = new Directions(string.Join(",", new string[] { route.SelectSingleNode("start_location/lat").InnerText, route.SelectSingleNode("start_location/lng").InnerText }), string.Join(",", new string[] { route.SelectSingleNode("end_location/lat").InnerText, route.SelectSingleNode("end_location/lng").InnerText }), route.SelectSingleNode("start_address")?.InnerText, route.SelectSingleNode("end_address")?.InnerText, steps, route.SelectSingleNode("duration/value")?.InnerText, route.SelectSingleNode("distance/value")?.InnerText);
                        }
                    }
                }
            }

            return await Task.FromResult(directions);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Encodes points as a polyline string. Each coordinate is scaled by 100000, rounded, and
        /// written as its difference from the previous point, starting from zero.
        /// </summary>
        private string EncodePolylinePoints(List<Geodetic> points)
        {
            // encoded value
            StringBuilder str = new StringBuilder();

            // Writes one signed difference. The value is doubled and, if negative, bit-inverted so
            // that the low bit marks the sign. It is then emitted in 5-bit groups, lowest first,
            // each offset by 63 into a printable character and flagged with 0x20 while more groups
            // follow. For 17, the shifted value 34 gives 'a' then '@'; for -1, the shifted -2
            // inverts to 1 and gives '@'.
            void encodeDiff(int diff)
            {
                int shifted = diff << 1;
                if (diff < 0)
                {
                    shifted = ~shifted;
                }

                int rem = shifted;
                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            }

            int lastLat = 0;
            int lastLng = 0;
            foreach (var point in points)
            {
                // Latitude is encoded before longitude for each point, which is the order the
                // decoder reads them back.
                int lat = (int)Math.Round(point.Latitude * 1E5);
                int lng = (int)Math.Round(point.Longitude * 1E5);

                encodeDiff(lat - lastLat);
                encodeDiff(lng - lastLng);

                lastLat = lat;
                lastLng = lng;
            }

            return str.ToString();
        }

        /// <summary>
        /// Reverses the polyline encoding into Geodetic points, converting each decoded degree
        /// value to radians with zero height. A null or empty input gives null rather than an empty
        /// list.
        /// </summary>
        private List<Geodetic> DecodePolylinePoints(string encodedPoints)
        {
            if (encodedPoints == null || encodedPoints == "")
            {
                return null;
            }

            var points = new List<Geodetic>();

            try
            {
                char[] polylinechars = encodedPoints.ToCharArray();
                int index = 0;

                int currentLat = 0;
                int currentLng = 0;
                int next5bits;
                int sum;
                int shifter;

                // Each pass reads one latitude and one longitude. Each value is a run of
                // characters where the character code minus 63 holds 5 data bits, and a result of
                // 32 or more flags that another character follows.
                while (index < polylinechars.Length)
                {
                    // calculate next latitude
                    sum = 0;
                    shifter = 0;
                    do
                    {
                        next5bits = (int)polylinechars[index++] - 63;
                        sum |= (next5bits & 31) << shifter;
                        shifter += 5;
                    } while (next5bits >= 32 && index < polylinechars.Length);

                    // If the string runs out during or just after a latitude, the loop stops
                    // without adding a point.
                    if (index >= polylinechars.Length)
                        break;

                    // An odd sum marks a negative value. For '@' the sum is 1, giving ~0 = -1,
                    // which undoes the encoder's inversion; even sums are simply halved.
                    currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                    //calculate next longitude
                    sum = 0;
                    shifter = 0;
                    do
                    {
                        next5bits = (int)polylinechars[index++] - 63;
                        sum |= (next5bits & 31) << shifter;
                        shifter += 5;
                    } while (next5bits >= 32 && index < polylinechars.Length);

                    // The loop stops only if the string ended while a continuation flag was still
                    // set, so a longitude in the final character still completes its point.
                    if (index >= polylinechars.Length && next5bits >= 32)
                        break;

                    currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;
                    // The running totals are in hundred-thousandths of a degree; 5150000 becomes
                    // 51.5 degrees before conversion to radians.
                    Geodetic p = new Geodetic((Convert.ToDouble(currentLat) / 1e5).DegreesToRadians(), (Convert.ToDouble(currentLng) / 1e5).DegreesToRadians(), 0.0);
                    points.Add(p);
                }
            }
            catch (Exception)
            {
            }
            // Because exceptions during decoding are caught above, this returns the points decoded
            // up to that moment.
            return points;
        }

        #endregion
    }
}
