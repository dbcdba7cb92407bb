/*
 * Contract with one read-only Type property, ObjectType.
 */
using System;

namespace WinWELNEFENDataLibrary.Models
{
    public interface IDragable
    {
        Type ObjectType { get; }
    }
}
