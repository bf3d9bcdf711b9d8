/*
 * Each nonzero value is a distinct power of two, so several errors can be combined in one integer
 * with bitwise OR, and None (0) means no bit is set.
 */
namespace AbpiMdApp {
    public enum MeasurementErrors {
        None = 0,
        NoOscillations = 1,
        AnomalyDetected = 2,
        Underinflated = 4,
        HeartRateError = 8,
        AbpiIndexError = 16,
        InflationError = 32,
        DeflationTooFast = 64,
        SystolicPressureError = 128,
        DiastolicPressureError = 256,
        MeanPressureError = 512,
        SpikeDetected = 1024,
        MeasurementTerminated = 2048
    }
}
