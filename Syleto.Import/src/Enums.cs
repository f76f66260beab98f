/*
 * Option sets for the import, each member with display text taken from resources by the named key
 * through DescriptionFromResource. The numeric values are set explicitly, so members keep their
 * numbers if the list is reordered.
 */
using NTI.Toolkit.WPF.Utilities;

namespace Syleto.Import
{
    public enum AddhocCANTType
    {
        [DescriptionFromResource(typeof(Properties.Resources), "None")]
        None = 0,

        [DescriptionFromResource(typeof(Properties.Resources), "Tangent")]
        Tangent = 1,

        [DescriptionFromResource(typeof(Properties.Resources), "TangentSpiral")]
        TangentSpiral = 2,

        [DescriptionFromResource(typeof(Properties.Resources), "Full")]
        Full = 3,
    }

    /// <summary>
    /// Three choices, numbered 0 to 2, each with a matching resource key.
    /// </summary>
    public enum PivotMethodType
    {
        [DescriptionFromResource(typeof(Properties.Resources), "LowSideRail")]
        LowSideRail = 0,

        [DescriptionFromResource(typeof(Properties.Resources), "HighSideRail")]
        HighSideRail = 1,

        [DescriptionFromResource(typeof(Properties.Resources), "CenterBaseline")]
        CenterBaseline = 2,
    }
}
