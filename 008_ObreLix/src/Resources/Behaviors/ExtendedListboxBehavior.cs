/*
 * Turns a ListBox whose rows each hold a TextBox into a line editor for an enclosing Calculator.
 * Preview key and mouse handlers move focus between row text boxes and keep a multi-selection.
 * Before the Calculator's KeyDownCommand runs, they push the focused row index, the pressed key
 * and the Shift state onto the Calculator. A layout handler focuses the last row when the row
 * count changes. Select all, copy and paste are offered both as Ctrl+A/C/V shortcuts and as a
 * context menu that the behavior builds and later unhooks by matching item headers. Rows are found
 * through ItemContainerGenerator and visual-tree searches, so a row without a generated container
 * yields no TextBox.
 */
using ObreLix.Models;
using ObreLix.ViewModels.Controls;
using ObreLix.Views.Controls;
using Microsoft.Xaml.Behaviors;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CalculatorResources = ObreLix.Properties.Resources;

namespace ObreLix.Resources.Behaviors
{
    public class ExtendedListboxBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Anchor row for Shift+click range selection. Ctrl+click and plain clicks set it; it is 0
        /// before any click.
        /// </summary>
        private int lastMouseDownIndex;
        /// <summary>
        /// Row that a double-click put into editing. A later left click on a different row takes
        /// focus away from it. It starts at 0 and is never set to -1, so the greater-than-minus-one
        /// test always passes.
        /// </summary>
        private int doubleClickIndex;
        /// <summary>
        /// Set by the double-click handler. The next left-button PreviewMouseDown that lands on a
        /// row reads it, treats that click as the double-click and resets it.
        /// </summary>
        private bool isDoubleClick;
        /// <summary>
        /// Row count at the last focus of the last row, so that only a pass after rows were added
        /// or removed focuses and scrolls to it.
        /// </summary>
        private int focusedItemCount;

        public bool EnableArrowKeyNavigation { get; set; }

        /// <summary>
        /// Preview (tunnelling) events reach the ListBox before the row TextBoxes, so it can act on
        /// keys and clicks first. A ContextMenu already assigned in XAML is left in place.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.LayoutUpdated += AssociatedObject_LayoutUpdated;
            AssociatedObject.PreviewKeyDown += AssociatedObject_KeyDown;
            AssociatedObject.PreviewKeyUp += AssociatedObject_KeyUp;
            AssociatedObject.PreviewMouseDown += AssociatedObject_MouseDown;
            AssociatedObject.PreviewMouseDoubleClick += AssociatedObject_MouseDoubleClick;
            if (AssociatedObject.ContextMenu == null)
            {
                // A null element puts the menu on the ListBox itself.
                CreateContextMenu(null);
            }
        }

        /// <summary>
        /// Mirrors OnAttached. Any ListBox menu present is unhooked and removed, whether or not
        /// this behavior built it.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.LayoutUpdated -= AssociatedObject_LayoutUpdated;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_KeyDown;
            AssociatedObject.PreviewKeyUp -= AssociatedObject_KeyUp;
            AssociatedObject.PreviewMouseDown -= AssociatedObject_MouseDown;
            AssociatedObject.PreviewMouseDoubleClick -= AssociatedObject_MouseDoubleClick;

            if (AssociatedObject.ContextMenu != null)
            {
                UnsubscribeContextMenu(null);
            }

            // Called last so AssociatedObject is still available while handlers are removed.
            base.OnDetaching();
        }

        private void AssociatedObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            isDoubleClick = true;
        }

        /// <summary>
        /// This runs on every layout pass; only after the row count has changed does an empty last
        /// line get focus and the list scroll to the bottom.
        /// </summary>
        private void AssociatedObject_LayoutUpdated(object? sender, EventArgs e)
        {
            // FocusLastItem itself skips an empty list, whose count is recorded too.
            if (AssociatedObject.Items.Count != focusedItemCount)
            {
                // Recorded before focusing, so layout passes caused by the focus and scroll see an
                // unchanged count and do not repeat the work.
                focusedItemCount = AssociatedObject.Items.Count;
                FocusLastItem();
            }
        }

        private void FocusLastItem()
        {
            if (AssociatedObject.Items.Count > 0)
            {
                var lastItemIndex = AssociatedObject.Items.Count - 1;
                // The cast yields null while the last container is not generated yet, and
                // FindVisualChild then returns null as well.
                var lastItem = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(lastItemIndex);
                var textBox = FindVisualChild<TextBox>(lastItem);
                // Only a blank last row takes focus; a row that already holds text is scrolled to
                // but not focused.
                if (textBox != null && string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Focus();
                }
                AssociatedObject.ScrollIntoView(lastItem);
            }
        }

        /// <summary>
        /// After a key is released, re-reads which row is focused (it may have moved during key
        /// down), clears CurrentKey to Key.None and refreshes Shift, so the key-down values do not
        /// linger on the Calculator.
        /// </summary>
        private void AssociatedObject_KeyUp(object? sender, KeyEventArgs e)
        {
            Calculator calculator = FindVisualParent<Calculator>(AssociatedObject);
            int focusedIndex = GetIndexContainingFocusedTextBox();
            calculator.CurrentLineIndex = focusedIndex;
            calculator.CurrentKey = Key.None;
            calculator.IsShiftButtonPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        /// <summary>
        /// Order matters: Ctrl shortcuts are tried first, then an empty list forwards straight to
        /// KeyDownCommand. Otherwise the row, key and Shift state are stored before any
        /// key-specific action runs. For Down pressed in row 2, CurrentLineIndex becomes 2 and
        /// focus then moves to row 3, or to the next editable row after it.
        /// </summary>
        public void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            Calculator calculator = FindVisualParent<Calculator>(AssociatedObject);
            if (sender is ListBox myList && calculator != null)
            {
                bool shortCutExecuted = ExecuteContextMenuShortcuts(sender, e.Key);
                if (shortCutExecuted)
                {
                    // Stops the key here so it does not also reach the focused row TextBox.
                    e.Handled = shortCutExecuted;
                    return;
                }

                // With no rows there is nothing to focus, so CurrentLineIndex and CurrentKey keep
                // their earlier values when the command runs.
                if (myList.Items.Count == 0)
                {
                    calculator.KeyDownCommand.Execute(null);
                    return;
                }

                int focusedIndex = GetIndexContainingFocusedTextBox();
                // Set before the switch, so the Calculator sees the row and key as they were
                // before arrow or Backspace handling moves focus.
                calculator.CurrentLineIndex = focusedIndex;
                calculator.CurrentKey = e.Key;
                calculator.IsShiftButtonPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                // Marking Up and Down handled keeps the ListBox's own selection navigation from
                // running. Space is swallowed. Back, Delete and Enter decide Handled in their
                // helpers.
                switch (e.Key)
                {
                    case Key.Down:
                        ExecuteArrowKeyDown(focusedIndex);
                        e.Handled = true;
                        break;
                    case Key.Up:
                        ExecuteArrowKeyUp(focusedIndex);
                        e.Handled = true;
                        break;
                    case Key.Back:
                    case Key.Delete:
                        ExecuteBackspace(calculator, e, focusedIndex);
                        break;
                    case Key.Enter:
                        ExecuteEnter(calculator, e);
                        break;
                    case Key.Space:
                        e.Handled = true;
                        break;

                    default:
                        {
                            // A minus typed inside a focused row returns unhandled and without the
                            // command, so the character still reaches the TextBox. With no row
                            // focused it is forwarded like any other key.
                            if (focusedIndex > -1 && (e.Key == Key.OemMinus || e.Key == Key.Subtract))
                            {
                                return;
                            }
                            calculator.KeyDownCommand.Execute(null);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Sends A, C and V to the same handlers the context menu items use. The null
        /// RoutedEventArgs is never read by those handlers. The result tells the caller whether the
        /// key belonged to this group.
        /// </summary>
        private bool ExecuteContextMenuShortcuts(object sender, Key key)
        {
            switch (key)
            {
                case Key.A:
                    //SelectAll
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        SelectAllItems(sender, null!);
                    }
                    return true;
                case Key.C:
                    //Copy
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        CopySelectedItems(sender, null!);
                    }
                    return true;
                case Key.V:
                    //Paste
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        PasteItems(sender, null!);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only clicks inside a row container count; the row index comes from that container. For
        /// the left button, the steps run in order: a pending double-click, leaving a
        /// double-clicked row, then the Ctrl, Shift or plain-click selection. Any other button
        /// gives the row's TextBox its own context menu.
        /// </summary>
        private void AssociatedObject_MouseDown(object? sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject source)
            {
                return;
            }

            ListBoxItem listBoxItem = FindVisualParent<ListBoxItem>(source);

            if (listBoxItem == null)
            {
                return;
            }

            int index = AssociatedObject.ItemContainerGenerator.IndexFromContainer(listBoxItem);


            if (e.ChangedButton == MouseButton.Left)
            {
                Calculator calculator = FindVisualParent<Calculator>(AssociatedObject);
                if (isDoubleClick)
                {
                    // Remembered so a later left click on another row can take focus back from
                    // this one.
                    doubleClickIndex = index;
                    SetFocus(index);
                    // Handled keeps the ListBox from turning this click into a selection change.
                    // The view model is then marked active.
                    e.Handled = true;
                    isDoubleClick = false;
                    SetCalculatorAsActive(calculator, true);
                    return;
                }

                // Leaving the edited row: its TextBox loses focus, the Calculator gets no current
                // line and the view model is marked inactive.
                if (doubleClickIndex > -1 && doubleClickIndex != index)
                {
                    RemoveFocus(doubleClickIndex);
                    calculator.CurrentLineIndex = -1;
                    SetCalculatorAsActive(calculator, false);
                }

                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    // Ctrl+click adds to the selection without clearing it, and the clicked row
                    // becomes the anchor for a later Shift+click.
                    listBoxItem.IsSelected = true;
                    lastMouseDownIndex = index;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    SelectListboxItemOnShift(index);
                }
                else
                {
                    // A plain click clears the selection, makes this row the anchor and moves
                    // focus off its TextBox, so a single click never starts editing. Handled keeps
                    // the ListBox from selecting the row.
                    UnselectAllListboxItems(index);
                    e.Handled = true;
                }
            }
            else
            {
                //On any other mouse button
                TextBox textBox = FindVisualChild<TextBox>(listBoxItem);
                if (textBox != null)
                {
                    // Each non-left click assigns a newly built menu to the row's TextBox.
                    // ExecuteBackspace unhooks it when that row goes blank.
                    CreateContextMenu(textBox);
                }
            }
        }

        /// <summary>
        /// Only a CalculatorViewModel DataContext gets IsActive set; any other DataContext is
        /// ignored.
        /// </summary>
        private void SetCalculatorAsActive(Calculator calculator, bool isActive)
        {
            if (calculator.DataContext is CalculatorViewModel viewmodel)
            {
                viewmodel.IsActive = isActive;
            }
        }

        /// <summary>
        /// Scans the rows in order for the first generated container whose TextBox has logical
        /// focus (IsFocused). It returns -1 when none does, for example when focus sits on the
        /// ListBox itself. Every key press walks each row's visual tree, so the cost grows with the
        /// row count.
        /// </summary>
        private int GetIndexContainingFocusedTextBox()
        {
            int index = -1;
            for (int i = 0; i < AssociatedObject.Items.Count; i++)
            {
                var item = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i);
                var textBox = FindVisualChild<TextBox>(item);
                if (item != null && textBox != null && textBox.IsFocused)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Starts with obj itself, so an obj that is already a T is returned unchanged. Otherwise
        /// it climbs VisualTreeHelper parents to the root and returns null if none matches.
        /// </summary>
        private T? FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T parent)
                {
                    return parent;
                }
                obj = VisualTreeHelper.GetParent(obj);
            };
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own descendants, and
        /// earlier children win. A TextBox nested under the first child is therefore found before
        /// one that is a direct child further along.
        /// </summary>
        private T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return (T)child;
                }

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Steps down past rows that have no generated container, no TextBox or a read-only
        /// TextBox, and focuses the first editable row below. Shift adds that row to the selection.
        /// From -1 the check starts at row 0. Example: from row 2, with row 3 read-only and row 4
        /// editable, focus lands on row 4.
        /// </summary>
        private void ExecuteArrowKeyDown(int index)
        {
            while (index < AssociatedObject.Items.Count)
            {
                index++;
                if (CanSetFocus(index))
                {
                    SetFocus(index);
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                    {
                        break;
                    }
                    else
                    {
                        //Multi-Select with Key Down
                        SelectListboxItem(index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// From row 0 or -1 the loop never runs and nothing changes. Otherwise it skips rows the
        /// same way as the down key: from row 3 with row 2 read-only, focus lands on row 1.
        /// </summary>
        private void ExecuteArrowKeyUp(int index)
        {
            while (index > 0)
            {
                index--;
                if (CanSetFocus(index))
                {
                    SetFocus(index);
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                    {
                        break;
                    }
                    else
                    {
                        //Multi-Select with Key Up
                        SelectListboxItem(index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Edits the text itself for both Backspace and Delete, removing the character left of the
        /// caret: "1234" with the caret at 3 becomes "124" with the caret at 2. When the row is
        /// then blank, the row's menu is unhooked, KeyDownCommand runs and the TextBox at the
        /// Calculator's CurrentLineIndex is focused. Handled is set whenever a row was focused, so
        /// the TextBox's own deletion never runs.
        /// </summary>
        private void ExecuteBackspace(Calculator calculator, KeyEventArgs e, int lastIndex)
        {
            if (lastIndex < 0)
            {
                return;
            }

            ListBoxItem listBoxItem = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(lastIndex);
            TextBox textBox = FindVisualChild<TextBox>(listBoxItem);

            // With the caret at 0 the text is left as is, but a row that is already blank still
            // takes the path below.
            int selectionStart = textBox.CaretIndex;
            if (selectionStart > 0)
            {
                textBox.Text = textBox.Text.Remove(selectionStart - 1, 1);
                textBox.CaretIndex = selectionStart - 1;
            }
            if (textBox != null && string.IsNullOrWhiteSpace(textBox.Text))
            {
                UnsubscribeContextMenu(textBox);
                calculator.KeyDownCommand.Execute(null);

                //After removing the line, we need to point to the last textbox
                var listBoxCalculatorLine = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(calculator.CurrentLineIndex);
                var newFocusedTextbox = FindVisualChild<TextBox>(listBoxCalculatorLine);
                if (newFocusedTextbox != null)
                {
                    newFocusedTextbox.Focus();
                    // The caret goes to the end so further presses keep deleting from the end of
                    // that row.
                    newFocusedTextbox.CaretIndex = newFocusedTextbox.Text.Length;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enter only runs the command and is marked handled, so the TextBox does not receive it.
        /// </summary>
        private void ExecuteEnter(Calculator calculator, KeyEventArgs e)
        {
            calculator.KeyDownCommand.Execute(null);
            e.Handled = true;
        }

        /// <summary>
        /// Skips -1 and indexes past the end. It adds without clearing, so Shift+arrow extends the
        /// existing selection.
        /// </summary>
        private void SelectListboxItem(int index)
        {
            if (index != -1 && index < AssociatedObject.Items.Count)
            {
                var item = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index);
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Clear runs only when something is selected. The index becomes the Shift anchor and its
        /// row loses focus either way.
        /// </summary>
        private void UnselectAllListboxItems(int index)
        {
            if (AssociatedObject.SelectedItems.Count > 0)
            {
                AssociatedObject.SelectedItems.Clear();
            }
            lastMouseDownIndex = index;
            RemoveFocus(index);
        }

        /// <summary>
        /// Selects every row from the anchor to index inclusive, in either direction, on top of the
        /// current selection. Anchor 2 with a click on 5 selects 2, 3, 4 and 5; anchor 5 with a
        /// click on 2 selects 5, 4, 3 and 2.
        /// </summary>
        private void SelectListboxItemOnShift(int index)
        {
            if (lastMouseDownIndex < index)
            {
                for (int i = lastMouseDownIndex; i <= index; i++)
                {
                    SelectListboxItem(i);
                }
            }
            else
            {
                for (int i = lastMouseDownIndex; i >= index; i--)
                {
                    SelectListboxItem(i);
                }
            }
        }

        /// <summary>
        /// Builds a new three-item menu on each call. With null it goes on the ListBox only if the
        /// ListBox has none; a TextBox gets it in place of its current menu; any other element gets
        /// nothing.
        /// </summary>
        private void CreateContextMenu(UIElement element)
        {
            ContextMenu contextMenu = new();
            contextMenu.Items.Add(CreateMenu(CalculatorResources.ContextMenu_SelectAll, SelectAllItems));
            contextMenu.Items.Add(CreateMenu(CalculatorResources.ContextMenu_Copy, CopySelectedItems));
            contextMenu.Items.Add(CreateMenu(CalculatorResources.ContextMenu_Paste, PasteItems));
            if (element == null && AssociatedObject.ContextMenu == null)
            {
            AssociatedObject.ContextMenu = contextMenu;
            }
            else if (element is TextBox textbox)
            {
                textbox.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// The Click handler attached here is removed only by UnsubscribeContextMenuActions, which
        /// finds the item by this same header text.
        /// </summary>
        private MenuItem CreateMenu(string header, RoutedEventHandler eventHandler)
        {
            MenuItem menuItem = new()
            {
                Header = header
            };
            menuItem.Click += eventHandler;
            return menuItem;
        }

        /// <summary>
        /// A TextBox drops its own menu. Any other element, including null, acts on the ListBox's
        /// menu instead.
        /// </summary>
        private void UnsubscribeContextMenu(UIElement element)
        {
            if (element is TextBox textbox)
            {
                UnsubscribeContextMenuActions(textbox.ContextMenu);
                textbox.ContextMenu = null;
            }
            else
            {
                UnsubscribeContextMenuActions(AssociatedObject.ContextMenu);
                AssociatedObject.ContextMenu = null;
            }
        }

        /// <summary>
        /// Identifies items by comparing Header text with the localized resource strings, so only
        /// items whose headers still equal those strings are unhooked. Non-MenuItem entries and
        /// other headers are left alone.
        /// </summary>
        private void UnsubscribeContextMenuActions(ContextMenu contextMenu)
        {
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                foreach (var item in contextMenu.Items)
                {
                    if (item is MenuItem menuItem)
                    {
                        if (menuItem.Header?.ToString() == CalculatorResources.ContextMenu_SelectAll)
                        {
                            menuItem.Click -= SelectAllItems;
                        }
                        else if (menuItem.Header?.ToString() == CalculatorResources.ContextMenu_Copy)
                        {
                            menuItem.Click -= CopySelectedItems;
                        }
                        else if (menuItem.Header?.ToString() == CalculatorResources.ContextMenu_Paste)
                        {
                            menuItem.Click -= PasteItems;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds each item to SelectedItems. A ListBox in Single selection mode throws when
        /// SelectedItems is changed, so the list must allow multiple selection.
        /// </summary>
        private void SelectAllItems(object sender, RoutedEventArgs e)
        {
            foreach (var item in AssociatedObject.Items)
            {
                AssociatedObject.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Splits clipboard text on '\n' only and passes each piece to OnPasteOperand in order.
        /// "1\r\n2\r\n" gives "1\r", "2\r" and "". Nothing happens unless a Calculator with a
        /// CalculatorViewModel DataContext is found.
        /// </summary>
        private void PasteItems(object sender, RoutedEventArgs e)
        {
            Calculator calculator = FindVisualParent<Calculator>(AssociatedObject);
            if (Clipboard.ContainsText() && calculator != null && calculator.DataContext is CalculatorViewModel viewModel)
            {
                string[] clipBoardValues = Clipboard.GetText().Split(new char[] { '\n' });
                foreach (var item in clipBoardValues)
                {
                    calculator.OnPasteOperand(item);
                }
            }
        }

        /// <summary>
        /// Casts every selected item to CalculationItemViewModel, so the list's items must be of
        /// that type. AppendLine puts each Content on its own line, with a newline after the last
        /// one.
        /// </summary>
        private void CopySelectedItems(object sender, RoutedEventArgs e)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (CalculationItemViewModel item in AssociatedObject.SelectedItems)
            {
                stringBuilder.AppendLine(item.Content);
            }
            Clipboard.SetText(stringBuilder.ToString());
        }

        /// <summary>
        /// Clears the focused element of the TextBox's focus scope, asks the TextBox to move focus
        /// to the next element, then requests focus for the ListBox itself.
        /// </summary>
        private void RemoveFocus(int index)
        {
            var item = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index);
            TextBox textBox = FindVisualChild<TextBox>(item);
            if (textBox != null)
            {
                FocusManager.SetFocusedElement(textBox, null);
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                textBox.MoveFocus(request);
                AssociatedObject.Focus();
            }
        }

        /// <summary>
        /// Does nothing when the row has no generated container or no TextBox. Unlike CanSetFocus,
        /// it does not check IsReadOnly, so a double-click can focus a read-only row.
        /// </summary>
        private void SetFocus(int index)
        {
            var item = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index);
            var textbox = FindVisualChild<TextBox>(item);
            textbox?.Focus();
        }

        /// <summary>
        /// A row is an arrow-key target only when its container is generated and its TextBox is
        /// editable. Read-only rows, and rows a virtualizing list has not realized, are stepped
        /// over.
        /// </summary>
        private bool CanSetFocus(int index)
        {
            var item = (ListBoxItem)AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index);
            if (item == null)
            {
                return false;
            }

            var textbox = FindVisualChild<TextBox>(item);
            if (textbox == null)
            {
                return false;
            }

            return !textbox.IsReadOnly;
        }
    }
}
