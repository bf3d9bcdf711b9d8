/*
 * Stores one text comment tied to a measurement by MeasurementId, with its creator and timestamps;
 * it has no deletion fields.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class MeasurementComment : IEntity
    {
        public Guid Id { get; set; }

        public Guid MeasurementId { get; set; }

        public String CommentText { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime SystemModstamp { get; set; }
    }
}
