/*
 * Offset alignment combo box that adds a pick button to its template. Pressing the button asks the
 * user to pick an offset alignment in the drawing, filtered by the inherited base alignment id and
 * dynamic update flag. A successful pick becomes the selected item.
 */
using Autodesk.Civil.DatabaseServices;

using AutoCAD.Extensions.Civil.DatabaseServices;
using AutoCAD.Extensions.Civil.Properties;
using AutoCAD.Extensions.EditorInput;
using AutoCAD.Extensions.EditorInput.Enums;

using System.Windows;

using System.Windows.Controls;

namespace AutoCAD.Extensions.Civil.UI;

public class OffsetAlignmentPicker : OffsetAlignmentComboBox
{
  /// <summary>
  /// Prompt text for the pick; it defaults to the PickOffsetAlignment resource string.
  /// </summary>
  public static readonly DependencyProperty PickMessageProperty = DependencyProperty.Register(nameof(PickMessage),
    typeof(string),
    typeof(OffsetAlignmentPicker), new PropertyMetadata(Properties.Resources.PickOffsetAlignment));

  public string PickMessage
  {
    get => (string)GetValue(PickMessageProperty);
    set => SetValue(PickMessageProperty, value);
  }

  static OffsetAlignmentPicker() => UpdateMetadata(typeof(OffsetAlignmentPicker));

  /// <summary>
  /// Hooks the pick button each time a template is applied; base.OnApplyTemplate runs first so the
  /// base's own template handling is kept.
  /// </summary>
  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();

    // The button is optional: a template without a Button named Part_PickOffsetAlignment gives a
    // combo box with no picking.
    if (GetTemplateChild("Part_PickOffsetAlignment") is Button pickAlignmentButton)
    {
      pickAlignmentButton.Click += (s, e) =>
      {
        // Reads BaseAlignmentId, PickMessage and OnlyDynamicUpdate at click time, so later
        // property changes apply to the next pick.
        var pickResult = BaseAlignmentId.PickOffsetAlignment(PickMessage, OnlyDynamicUpdate);

        // A pick that does not finish with OK, such as a cancel, leaves the current selection
        // unchanged.
        if (pickResult.Status == PromptStatus.OK)
        {
          SelectedItem = pickResult.PickedEntity;
        }
      };
    }
  }
}
