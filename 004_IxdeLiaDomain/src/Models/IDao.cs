/*
 * Contract for data objects that expose a read-only Guid Id.
 */
using System;

namespace IxdeLia.Domain.Models
{
    public interface IDao
    {
        Guid Id { get; }
    }
}
