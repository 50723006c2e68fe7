/*
 * Two-value state telling whether a block is occupied or free.
 */
namespace AssemblyCSharp.TrackObjects
{
    public enum BlockMode
    {
        Occupied,
        Free
    }
}
