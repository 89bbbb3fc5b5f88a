/*
 * Contract with one settable nullable DateTimeOffset, LastUpdatedSince.
 */
using System;

namespace Contracts
{
    public interface ILastUpdatedSince
    {
        DateTimeOffset? LastUpdatedSince { get; set; }
    }
}
