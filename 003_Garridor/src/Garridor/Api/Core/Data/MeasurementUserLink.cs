/*
 * Links one user to one measurement by Guid, with an owner flag and deletion markers.
 */
using System;
using System.ComponentModel;

namespace Garridor.Api.Core.Data
{
    public class MeasurementUserLink : IEntity
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public Guid MeasurementId { get; set; }

        /// <summary>
        /// DefaultValue only describes the default to serializers and designers; the property
        /// starts false because that is the bool default.
        /// </summary>
        [DefaultValue(false)]
        public Boolean IsOwner { get; set; }

        [DefaultValue(false)]
        public Boolean IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime SystemModstamp { get; set; }
    }
}
