/*
 * Describes a measurement record: its id, owner, patient, date, integer type, data key and
 * deletion flag, plus the base entity fields.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public interface IMeasurementEntity : IEntity
    {
        Guid Id { get; set; }

        Guid OwnerId { get; set; }

        Guid PatientId { get; set; }

        DateTime MeasurementDate { get; set; }

        int MeasurementType { get; set; }

        string DataKey { get; set; }

        bool IsDeleted { get; set; }
    }
}
