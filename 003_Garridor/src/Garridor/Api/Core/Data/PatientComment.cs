/*
 * Holds one free-text comment on a patient, linked by PatientId, with its creator, creation time
 * and SystemModstamp.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class PatientComment : IEntity
    {
        public Guid Id { get; set; }
        public Guid PatientId { get; set; }

        public string CommentText { get; set; }

        public Guid CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime SystemModstamp { get; set; }
    }

}
