/*
 * Holds the fields shared by every measurement type: identity and ownership Guids, audit dates,
 * deletion markers, file size, and the arm and heart rate values that the derived measurement
 * classes inherit. It only stores values and runs no logic of its own.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class Measurement : IMeasurementEntity, IEntity
    {


        public String ModuleSerial { get; set; }

        public String ModuleSoftware { get; set; }

        public Guid Id { get; set; }

        public Guid OwnerId { get; set; }

        public Guid PatientId { get; set; }

        public DateTime MeasurementDate { get; set; }

        public int MeasurementType { get; set; }

        public String DataKey { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime SystemModstamp { get; set; }

        /// <summary>
        /// IsDeleted, DeletedBy and DeletedAt mark deletion on the record itself; the last two are
        /// nullable, so a record that is not deleted can hold no deleter and no delete time, while
        /// IsDeleted defaults to false.
        /// </summary>
        public Boolean IsDeleted { get; set; }

        public long FileSize { get; set; }

        public Guid? DeletedBy { get; set; }

        public DateTime? DeletedAt { get; set; }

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
