/*
 * Hosts a draggable calculator window whose state lives in the data context. The constructor binds
 * each dependency property to a data context property of the same name, four of them two-way, so
 * key and line changes made here flow back. Each key press first records the key and Shift state
 * into those bound properties, then hands the event to the ExtendedListboxBehavior attached to
 * CalculationListBox, if one is attached. Closing the window removes that behavior from the list
 * box before the base close runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ObreLix.Resources.Behaviors;
using ObreLix.Resources.CustomComponents;
using Microsoft.Xaml.Behaviors;

namespace ObreLix.Views.Controls
{
  /// <summary>
  /// Interaction logic for Calculator.xaml
  /// </summary>
  public partial class Calculator : DraggableWhitespaceWindow
  {
    public static readonly DependencyProperty ShowInstructionProperty = DependencyProperty.Register(
      nameof(ShowInstruction),
      typeof(bool),
      typeof(Calculator),
      new PropertyMetadata(false));

    public static readonly DependencyProperty CurrentKeyProperty = DependencyProperty.Register(
      nameof(CurrentKey),
      typeof(Key),
      typeof(Calculator),
      new PropertyMetadata(default(Key)));

    /// <summary>
    /// Registered under the name IsShiftButtonPressed, so the constructor's binding path is
    /// IsShiftButtonPressed, not IsShift.
    /// </summary>
    public static readonly DependencyProperty IsShiftProperty = DependencyProperty.Register(
      nameof(IsShiftButtonPressed),
      typeof(bool),
      typeof(Calculator),
      new PropertyMetadata(false));

    public static readonly DependencyProperty CurrentLineIndexProperty = DependencyProperty.Register(
      nameof(CurrentLineIndex),
      typeof(int),
      typeof(Calculator),
      new PropertyMetadata(0));

    public static readonly DependencyProperty KeyDownCommandProperty = DependencyProperty.Register(
      nameof(KeyDownCommand),
      typeof(ICommand),
      typeof(Calculator),
      new PropertyMetadata(null));

    public static readonly DependencyProperty OnPasteOperandProperty = DependencyProperty.Register(
      nameof(OnPasteOperand),
      typeof(Action<string>),
      typeof(Calculator),
      new PropertyMetadata(null));

    public bool ShowInstruction
    {
      get => (bool)GetValue(ShowInstructionProperty);
      set => SetValue(ShowInstructionProperty, value);
    }

    public Key CurrentKey
    {
      get => (Key)GetValue(CurrentKeyProperty);
      set => SetValue(CurrentKeyProperty, value);
    }

    public bool IsShiftButtonPressed
    {
      get => (bool)GetValue(IsShiftProperty);
      set => SetValue(IsShiftProperty, value);
    }

    public int CurrentLineIndex
    {
      get => (int)GetValue(CurrentLineIndexProperty);
      set => SetValue(CurrentLineIndexProperty, value);
    }

    public ICommand KeyDownCommand
    {
      get => (ICommand)GetValue(KeyDownCommandProperty);

      set => SetValue(KeyDownCommandProperty, value);
    }

    public Action<string> OnPasteOperand
    {
      get => (Action<string>)GetValue(OnPasteOperandProperty);

      set => SetValue(OnPasteOperandProperty, value);
    }

    public Calculator()
    {
      InitializeComponent();

      // Each binding path is the registered property name, resolved against the DataContext; the
      // four two-way bindings push values set in this window back to the data context.
      SetBinding(ShowInstructionProperty,
                 new Binding(ShowInstructionProperty.Name) { Mode = BindingMode.TwoWay });
      SetBinding(CurrentKeyProperty, new Binding(CurrentKeyProperty.Name) { Mode = BindingMode.TwoWay });
      SetBinding(IsShiftProperty, new Binding(IsShiftProperty.Name) { Mode = BindingMode.TwoWay });
      SetBinding(CurrentLineIndexProperty, new Binding(CurrentLineIndexProperty.Name) { Mode = BindingMode.TwoWay });
      // These two keep the default binding mode, taking the command and paste callback from the
      // data context.
      SetBinding(KeyDownCommandProperty, new Binding(KeyDownCommandProperty.Name));
      SetBinding(OnPasteOperandProperty, new Binding(OnPasteOperandProperty.Name));
    }

    private void CalculatorKeyDown(object sender, KeyEventArgs e)
    {
      // Set before forwarding, so the bound data context properties already hold the key and Shift
      // state when the behavior handles the event.
      CurrentKey = e.Key;
      // Masks out other modifiers: with Shift and Control held, the masked value is Shift, giving
      // true.
      IsShiftButtonPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
      Interaction.GetBehaviors(CalculationListBox).OfType<ExtendedListboxBehavior>().FirstOrDefault()?.AssociatedObject_KeyDown(CalculationListBox, e);
    }

    protected override void OnClosed(EventArgs e)
    {
      // Removing the behavior from the collection detaches it from CalculationListBox.
      var behavior = Interaction.GetBehaviors(CalculationListBox).OfType<ExtendedListboxBehavior>().FirstOrDefault();
      Interaction.GetBehaviors(CalculationListBox).Remove(behavior);
      base.OnClosed(e);
    }
  }
}
