using System;
using System.Windows.Controls.Primitives;

namespace AutoCAD.Extensions.UI.Controls;

/// <summary>
/// A tooltip at the mouse cursor during a prompt, e.g. the station under the cursor while a point is
/// picked. It opens on the first UpdateContent and closes on Dispose.
/// </summary>
public sealed class ToolTip : IDisposable
{
  /// <summary>
  /// The WPF tooltip, made on the first update. The field is typed object so that a prompt answered on the
  /// command line, which never updates it, can make and dispose this class where no WPF is loaded.
  /// </summary>
  object _toolTip;

  public void UpdateContent(string text) => Show(text);

  /// <summary>
  /// Opened again on each update, so that it moves to where the cursor is now.
  /// </summary>
  void Show(string text)
  {
    var toolTip = (System.Windows.Controls.ToolTip)(_toolTip ??= new System.Windows.Controls.ToolTip { Placement = PlacementMode.Mouse });
    toolTip.Content = text;
    toolTip.IsOpen = false;
    toolTip.IsOpen = true;
  }

  public void Dispose()
  {
    if (_toolTip != null)
      Close();
  }

  void Close() => ((System.Windows.Controls.ToolTip)_toolTip).IsOpen = false;
}
