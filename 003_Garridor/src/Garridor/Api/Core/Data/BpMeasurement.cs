/*
 * BpMeasurement adds no members of its own, so all its arm and heart rate values come from
 * Measurement; its nested Metadata is an unrelated flat class that repeats those same arm, heart
 * rate, role and sample fields.
 */
namespace Garridor.Api.Core.Data
{
    public class BpMeasurement : Measurement
    {
        public class Metadata
        {
            public short HeartRate { get; set; }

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
