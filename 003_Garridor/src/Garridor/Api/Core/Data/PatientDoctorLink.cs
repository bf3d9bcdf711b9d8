/*
 * Links one doctor to one patient by their ids; IsOwner marks an owning link and IsDeleted flags a
 * deleted link.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class PatientDoctorLink : IEntity
    {
        public Guid Id { get; set; }
        public Guid DoctorId { get; set; }
        public Guid PatientId { get; set; }
        public bool IsOwner { get; set; }

        public bool IsDeleted { get; set; }

        public Guid CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime SystemModstamp { get; set; }

    }
}
