/*
 * Two contracts: one exposes a read-only timeline object, the other a settable string Id.
 */
using System;

namespace PelbeTro.Video.Project
{
    public interface IGetTimelineObject
    {
        TimelineObject Object
        {
            get;
        }
    }

    public interface IMenuId
    {
        string Id { get; set; }
    }
}
