/*
 * Picks a reader for one Civil 3D point user-defined property and can set up the "Welmeno" point
 * classification. GetProperty looks at the runtime type of the property and returns a matching
 * handler, or the default handler for any other type. Each handler keeps that property, casts it
 * back to its concrete type, and reads the point's value as a string. A failed read gives "".
 * CreateWelmeNoClassification creates the classification with its string properties only when the
 * drawing lacks it.
 */
using Autodesk.Civil.DatabaseServices;
using System.Globalization;

namespace Welmeno.Model.Common;

/// <summary>
/// Chooses a way to read a point's user-defined property by the runtime type of that property.
/// </summary>
public abstract class PointUDPHandling
{
    /// <summary>
    /// CreateWelmeNoClassification uses this one name both to test for the classification and to
    /// create it.
    /// </summary>
    public const string ClassificationName = "Welmeno";

    public abstract string GetCpiProperty(CogoPoint PointToExport);

    public abstract void SetCpiProperty(CogoPoint PointToExport);

    /// <summary>
    /// Each handler keeps the property it was made for.
    /// </summary>
    protected UDP UserDefinedProperty { get; set; }

    /// <summary>
    /// The subclasses later cast this property to their own concrete type. GetProperty keeps that
    /// cast valid by pairing each handler with the type it was chosen for.
    /// </summary>
    public PointUDPHandling(UDP userDefinedProperty)
    {
        UserDefinedProperty = userDefinedProperty;
    }

    public static PointUDPHandling GetProperty(UDP userDefinedProperty)
    {
        // Matches on the type name as a string, so a type named anything else falls to the default
        // handler, which always returns "".
        switch (userDefinedProperty.GetType().Name)
        {
            case "UDPInteger":
                // Reaching this case means the runtime type is named UDPInteger, so the cast in
                // UDPIntegerHandling matches.
                return new UDPIntegerHandling(userDefinedProperty);
            case "UDPString":

                return new UDPStringHandling(userDefinedProperty);
            case "UDPDouble":

                return new UDPDoubleHandling(userDefinedProperty);
            case "UDPBoolean":

                return new UDPBoolHandling(userDefinedProperty);

            default:

                return new UDPDefaultHandling(userDefinedProperty);
        }
    }

    /// <summary>
    /// Does nothing if the classification exists, so properties added to a classification that
    /// already exists are never created here.
    /// </summary>
    public static void CreateWelmeNoClassification(Autodesk.Civil.ApplicationServices.CivilDocument doc)
    {
        if (doc.PointUDPClassifications.Contains(ClassificationName))
            return;
        // Add returns the new classification, and AddProperty fills it with the properties below.
        var newClassification = doc.PointUDPClassifications.Add(ClassificationName);

        // Creates seven properties in this order. The name is the first argument and the
        // description is the second.
        AddProperty(newClassification, "Welmeno_SBB_Code", "SBB code");
        AddProperty(newClassification, "Welmeno_Number", "Number");
        AddProperty(newClassification, "Welmeno_Date", "Date of Creation; Format YYYYMMDD Datum der Erstellung, Format JJJJMMTT");
        AddProperty(newClassification, "Welmeno_Remark", "Remarks, Comments Bemerkung");
        AddProperty(newClassification, "Welmeno_Creator", "Creator");
        AddProperty(newClassification, "Welmeno_Cant", "Cant in mm Überhöhung in mm");
        AddProperty(newClassification, "Welmeno_Azimut", "Azimit of the rail track Azimut des Gleises");
    }

    private static void AddProperty(UDPClassification classification, string Name, string Description)
    {
        // Every property is created as a string with an empty default, including the date, cant
        // and azimuth.
        var attributeTypeInfoString = new AttributeTypeInfoString(Name)
        {
            Description = Description,
            DefaultValue = "",
        };
        classification.CreateUDP(attributeTypeInfoString);
    }
}

internal class UDPIntegerHandling : PointUDPHandling
{
    public UDPIntegerHandling(UDP userDefinedProperty) : base(userDefinedProperty)
    {
    }

    public override string GetCpiProperty(CogoPoint PointToExport)
    {
        string CPIValue = "";
        // The cast sits outside the try. If the handler was built for another property type, the
        // cast throws instead of giving "".
        var UDP = (UDPInteger)UserDefinedProperty;
        try
        {
            // Any exception from reading the value, such as one thrown by GetUDPValue, is caught
            // below and turns into "".
            CPIValue = Convert.ToString(PointToExport.GetUDPValue(UDP));
        }
        catch
        {
            CPIValue = "";
        }
        return CPIValue;
    }

    public override void SetCpiProperty(CogoPoint PointToExport)
    {
    }
}

internal class UDPStringHandling : PointUDPHandling
{
    public UDPStringHandling(UDP userDefinedProperty) : base(userDefinedProperty)
    {
    }

    public override string GetCpiProperty(CogoPoint PointToExport)
    {
        string CPIValue = "";
        // Cast to the string property type. The value is then read the same way as the other
        // handlers, and a failed read gives "".
        var UDP = (UDPString)UserDefinedProperty;
        try
        {
            CPIValue = Convert.ToString(PointToExport.GetUDPValue(UDP));
        }
        catch
        {
            CPIValue = "";
        }
        return CPIValue;
    }

    public override void SetCpiProperty(CogoPoint PointToExport)
    {
    }
}

internal class UDPDoubleHandling : PointUDPHandling
{
    public UDPDoubleHandling(UDP userDefinedProperty) : base(userDefinedProperty)
    {
    }

    public override string GetCpiProperty(CogoPoint PointToExport)
    {
        string CPIValue = "";
        var UDP = (UDPDouble)UserDefinedProperty;
        try
        {
            // Uses invariant culture so a decimal prints with "." whatever the machine locale, for
            // example 1.5, never 1,5.
            CPIValue = Convert.ToString(PointToExport.GetUDPValue(UDP), CultureInfo.InvariantCulture);
        }
        catch
        {
            CPIValue = "";
        }
        return CPIValue;
    }

    public override void SetCpiProperty(CogoPoint PointToExport)
    {
    }
}

internal class UDPBoolHandling : PointUDPHandling
{
    public UDPBoolHandling(UDP userDefinedProperty) : base(userDefinedProperty)
    {
    }

    public override string GetCpiProperty(CogoPoint PointToExport)
    {
        string CPIValue = "";
        var UDP = (UDPBoolean)UserDefinedProperty;
        try
        {
            // Calls ToString on the value itself, so a true value becomes "True" with a capital
            // letter rather than "true".
            CPIValue = PointToExport.GetUDPValue(UDP).ToString();
        }
        catch
        {
            CPIValue = "";
        }
        return CPIValue;
    }

    public override void SetCpiProperty(CogoPoint PointToExport)
    {
    }
}

internal class UDPDefaultHandling : PointUDPHandling
{
    public UDPDefaultHandling(UDP userDefinedProperty) : base(userDefinedProperty)
    {
    }

    public override string GetCpiProperty(CogoPoint PointToExport)
    {
        // Returns "" without touching the point, for any property type not matched in GetProperty.
        return "";
    }

    public override void SetCpiProperty(CogoPoint PointToExport)
    {
    }
}
