/*
 * Holds the details of one measurement together with the identifying and demographic data of its
 * patient; patient id and birth date are nullable, so either may be absent.
 */
using System;

namespace mTABLET_Print_Service.Core
{
    public class MeasurementData
    {
        public string MeasurementType { get; set; }
        public DateTime MeasurementDate { get; set; }
        public Guid? PatientId { get; set; }
        public string IdNumber { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        public DateTime? PatientBirthDate { get; set; }
        public string PatientGender { get; set; }
    }
}
