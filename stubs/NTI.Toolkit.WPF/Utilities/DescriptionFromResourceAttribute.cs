// Stands in for NTI.Toolkit.WPF.Utilities.DescriptionFromResourceAttribute of the maker's WPF toolkit.
using System;
using System.ComponentModel;
using System.Reflection;

namespace NTI.Toolkit.WPF.Utilities;

/// <summary>
/// A description read from a resource class: the static string property named resourceName on resourceType.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class DescriptionFromResourceAttribute : DescriptionAttribute
{
  readonly Type _resourceType;
  readonly string _resourceName;

  public DescriptionFromResourceAttribute(Type resourceType, string resourceName)
  {
    _resourceType = resourceType;
    _resourceName = resourceName;
  }

  public override string Description =>
    (string)_resourceType.GetProperty(_resourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
      .GetValue(null);
}
