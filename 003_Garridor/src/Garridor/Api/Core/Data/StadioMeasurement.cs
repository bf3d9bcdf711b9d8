/*
 * Measurement carrying a float Stadio; nested Metadata repeats that single field.
 */
namespace Garridor.Api.Core.Data
{
    public class StadioMeasurement : Measurement
    {
        public float Stadio { get; set; }


        public class Metadata
        {
            public float Stadio { get; set; }
        }
    }
}
