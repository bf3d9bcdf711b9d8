/*
 * Describes a stored item owned by OwnerId: its DataKey, name, content type and long Size, plus
 * creator, creation and modification timestamps and a deletion flag.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class StoredData : IEntity
    {
        public Guid Id { get; set; }
        public Guid OwnerId { get; set; }
        public string DataKey { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }

        public Guid CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime SystemModstamp { get; set; }

        public bool IsDeleted { get; set; }

    }
}
