/*
 * Lists the pivot methods with fixed values 0 to 2, each described through the named key in the
 * model's Resources class.
 */
using NTI.Toolkit.WPF.Utilities;

namespace Welmeno.Model.Import
{
    public enum PivotMethodType
    {
        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "LowSideRail")]
        LowSideRail = 0,
        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "HighSideRail")]
        HighSideRail = 1,
        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "CenterBaseline")]
        CenterBaseline = 2
    }
}
