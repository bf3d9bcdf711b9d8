/*
 * Holds ABI result values as plain settable properties. AbiMeasurement adds per-leg results to the
 * arm and heart rate values it inherits from Measurement. Its nested Metadata is a separate flat
 * class that carries the leg values, the arm values, the heart rate and the role and sample fields
 * together. Nothing here links the two types, so a value set on one is not seen on the other.
 */
namespace Garridor.Api.Core.Data
{
    public class AbiMeasurement : Measurement
    {
        public float IndexLeft { get; set; }

        public float IndexRight { get; set; }

        public short SysLegLeft { get; set; }

        public short MapLegLeft { get; set; }

        public short DiaLegLeft { get; set; }

        public short SysLegRight { get; set; }

        public short MapLegRight { get; set; }

        public short DiaLegRight { get; set; }

        public short ErrorLegLeft { get; set; }

        public short ErrorLegRight { get; set; }

        public short CuffSizeLegLeft { get; set; }

        public short CuffSizeLegRight { get; set; }

        /// <summary>
        /// Metadata derives from nothing, so it declares its own copies of the fields that
        /// AbiMeasurement inherits, and a property added to Measurement is not carried here unless
        /// it is added to this class too.
        /// </summary>
        public class Metadata
        {
            public short HeartRate { get; set; }

            public float IndexLeft { get; set; }

            public float IndexRight { get; set; }

            public short SysLegLeft { get; set; }

            public short MapLegLeft { get; set; }

            public short DiaLegLeft { get; set; }

            public short SysLegRight { get; set; }

            public short MapLegRight { get; set; }

            public short DiaLegRight { get; set; }

            public short ErrorLegLeft { get; set; }

            public short ErrorLegRight { get; set; }

            public short CuffSizeLegLeft { get; set; }

            public short CuffSizeLegRight { get; set; }

            public short SysArmLeft { get; set; }

            public short MapArmLeft { get; set; }

            public short DiaArmLeft { get; set; }

            public short SysArmRight { get; set; }

            public short MapArmRight { get; set; }

            public short DiaArmRight { get; set; }

            public short ErrorArmLeft { get; set; }

            public short ErrorArmRight { get; set; }

            public short CuffSizeArmLeft { get; set; }

            public short CuffSizeArmRight { get; set; }

            public short MeasurementRole { get; set; }

            public short MeasurementStartSample { get; set; }

            public short MeasurementMaxOsc { get; set; }
        }
    }
}
