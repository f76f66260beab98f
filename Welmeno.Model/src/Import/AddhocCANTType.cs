/*
 * Lists the ad hoc cant options, each with a display description looked up by key in the model's
 * Resources class.
 */
using NTI.Toolkit.WPF.Utilities;

namespace Welmeno.Model.Import
{
    public enum AddhocCANTType
    {
        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "None")]
        None,

        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "Tangent")]
        Tangent,


        [DescriptionFromResource(typeof(Welmeno.Model.Properties.Resources), "TangentSpiral")]
        TangentSpiral
    }
}
