/*
 * Measurement carrying a float Scale; nested Metadata repeats that single field.
 */
namespace Garridor.Api.Core.Data
{
    public class ScaleMeasurement : Measurement
    {
        public float Scale { get; set; }


        public class Metadata
        {
            public float Scale { get; set; }
        }
    }
}
