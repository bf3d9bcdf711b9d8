/*
 * Adds who last changed a record, when it changed, and a checksum, both stored and computed, to
 * the base entity fields.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public interface IAuditableEntity : IEntity
    {
        Guid LastModifiedBy { get; set; }

        DateTime LastModifiedAt { get; set; }

        string CalculateChecksum();

        string Checksum { get; set; }
    }
}
