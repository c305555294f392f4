/*
 * Generic cached record: an identifier of type T plus when it was last cached.
 */
using System;

namespace MDSS_Project
{
    public interface ICachedEntity<T>
    {
        T Id { get; set; }

        DateTime DateLastCached { get; set; }
    }
}
