/*
 * Lists the fields every entity shares: creator, creation time and a system modification stamp.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public interface IEntity
    {
        Guid CreatedBy { get; set; }

        DateTime CreatedAt { get; set; }

        DateTime SystemModstamp { get; set; }
    }
}
