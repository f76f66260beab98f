namespace AutoCAD.Extensions.Civil.Properties;

/// <summary>
/// Strongly typed access to the strings of Resources.resx.
/// </summary>
internal static class Resources
{
  static System.Resources.ResourceManager resourceManager;

  internal static System.Resources.ResourceManager ResourceManager =>
    resourceManager ??= new System.Resources.ResourceManager("AutoCAD.Extensions.Civil.Properties.Resources", typeof(Resources).Assembly);

  internal static System.Globalization.CultureInfo Culture { get; set; }

  /// <summary>Versatzachse wählen</summary>
  internal static string PickOffsetAlignment => ResourceManager.GetString("PickOffsetAlignment", Culture);

  /// <summary>DGM wählen</summary>
  internal static string PickSurface => ResourceManager.GetString("PickSurface", Culture);
}
