/*
 * Kinds of entity with fixed numeric values. The numbering jumps from Spiral at 2 to StationJump
 * at 6.
 */
namespace Syleto.Import.TraHelper
{
    public enum TraEntityType
    {
        Line = 0,
        Arc = 1,
        Spiral = 2,
        StationJump = 6,
        NotValid = 7,
    }
}
