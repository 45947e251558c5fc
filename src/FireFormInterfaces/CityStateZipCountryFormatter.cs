using System.Linq;

namespace FireFormInterfaces
{
    /// <summary>
    /// Builds the one-line address part "City, ST 12345 US"; an empty part is left out with its
    /// separator.
    /// </summary>
    public class CityStateZipCountryFormatter
    {
        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }

        public string Format()
        {
            var rest = string.Join(" ", new[] { State, Zip, Country }.Where(part => !part.IsEmpty()));
            if (City.IsEmpty())
            {
                return rest;
            }
            return rest.Length == 0 ? City : City + ", " + rest;
        }
    }
}
