// Stands in for NTI.Toolkit.WPF.Controls.NumberUpDown of the maker's WPF toolkit.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NTI.Toolkit.WPF.Controls;

/// <summary>
/// A number box: shows Value through Format, reads typed text through TryParse when Enter is pressed or
/// the box loses focus; Value stays within Minimum and Maximum.
/// </summary>
public class NumberUpDown : TextBox
{
  public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double),
    typeof(NumberUpDown), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
      (d, e) => ((NumberUpDown)d).ShowValue(), (d, v) => ((NumberUpDown)d).Clamp((double)v)));

  public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double),
    typeof(NumberUpDown), new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

  public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double),
    typeof(NumberUpDown), new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

  public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
  public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
  public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

  public NumberUpDown() => ShowValue();

  protected virtual string Format(double value) => value.ToString(CultureInfo.CurrentCulture);

  protected virtual bool TryParse(string text, out double value) =>
    double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);

  object Clamp(double value) => Math.Max(Minimum, Math.Min(Maximum, value));

  void ShowValue() => Text = Format(Value);

  /// <summary>
  /// Text that does not parse is replaced by the current value.
  /// </summary>
  void ReadText()
  {
    if (TryParse(Text, out var value))
      Value = value;
    ShowValue();
  }

  protected override void OnPreviewKeyDown(KeyEventArgs e)
  {
    if (e.Key == Key.Enter)
    {
      ReadText();
      e.Handled = true;
    }
    base.OnPreviewKeyDown(e);
  }

  protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
  {
    ReadText();
    base.OnLostKeyboardFocus(e);
  }
}
