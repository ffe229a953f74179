using System;
using System.Globalization;
using System.Linq;
using Norrabex.Models;

namespace Norrabex.Utility
{
    public static class Utility
    {
        const double EarthRadiusKm = 6371;

        /// <summary>
        /// The great-circle distance in kilometres, as text with a '.' decimal point.
        /// </summary>
        public static string CalculateDistance(double lat1, double lon1, double lat2, double lon2)
        {
            return DistanceKm(lat1, lon1, lat2, lon2).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The place closest to the given point, or null when there is none.
        /// </summary>
        public static AddServicesListModel FindNearestPlace(double lat, double lng, AddServicesModel services)
        {
            return services?.service?
                .OrderBy(s => DistanceKm(lat, lng, Convert.ToDouble(s.latitude, CultureInfo.InvariantCulture), Convert.ToDouble(s.longitude, CultureInfo.InvariantCulture)))
                .FirstOrDefault();
        }

        static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = Radians(lat2 - lat1), dLon = Radians(lon2 - lon1);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Sqrt(a));
        }

        static double Radians(double degrees) => degrees * Math.PI / 180;
    }
}
