using System.Collections.Generic;
using System.Linq;
using IxdeLia.Wpf.CustomControls.ListBoxes;
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using Xunit;

namespace Program.Tests.UiLibraries
{
    /// <summary>
    /// The tri-state checkbox tree behind 012's CheckBoxList, as 017's temporary-documents dialog
    /// fills it: folders with files, "select all" on the hidden root, a search filter.
    /// </summary>
    public class CheckBoxListViewModelTests
    {
        private static CheckBoxListViewModel Build(out CheckBoxGroupViewModel reports)
        {
            // Search is switched on so the SearchTerm tests have a filter to drive.
            var list = new CheckBoxListViewModel(searchVisibility: true);
            reports = list.AddFolder("Reports", null);
            list.AddItems(new List<CheckBoxModel> { new CheckBoxModel("q1.pdf"), new CheckBoxModel("Q2.pdf") }, null, reports);
            // Disabled, so select-all must leave it unchecked.
            list.AddItem(new CheckBoxModel("locked.pdf", isEnabled: false), null, reports);
            // Added to the root rather than to a folder.
            list.AddItem(new CheckBoxModel("notes.pdf", "Notes"), null);
            return list;
        }

        /// <summary>
        /// Only items that are both checked and visible are counted.
        /// </summary>
        private static string[] Selected(CheckBoxListViewModel list) => list.GetAllSelectedVisibleItems().Select(i => i.Name).ToArray();

        [Fact]
        public void SelectAll_ChecksEveryEnabledItemAndDeselectAllClearsThem()
        {
            var list = Build(out var reports);

            // Checking the hidden root acts as select-all.
            list.Root.IsChecked = true;

            Assert.Equal(new[] { "q1.pdf", "Q2.pdf", "notes.pdf" }, Selected(list));
            // The disabled file stays unchecked.
            Assert.Equal(4, list.GetAllItems().Count());

            list.DeselectAll();

            Assert.Empty(Selected(list));
            // Once cleared, the folder reads false rather than null.
            Assert.False(reports.IsChecked);
        }

        [Fact]
        public void CheckingItems_SetsTheParentsTriState()
        {
            var list = new CheckBoxListViewModel();
            var folder = list.AddFolder("F", null);
            var a = list.AddItem(new CheckBoxModel("a"), null, folder);
            var b = list.AddItem(new CheckBoxModel("b"), null, folder);

            a.IsChecked = true;
            // One of two children checked leaves the folder indeterminate (null), and the root
            // follows it.
            Assert.Null(folder.IsChecked);
            Assert.Null(list.Root.IsChecked);

            b.IsChecked = true;
            Assert.True(folder.IsChecked);
            Assert.True(list.Root.IsChecked);
        }

        [Fact]
        public void SearchTerm_HidesItemsWhoseNameDoesNotMatchAndSelectAllTakesOnlyVisibleOnes()
        {
            var list = Build(out var reports);

            // "Q" also matches "q1.pdf", so the filter ignores case.
            list.SearchTerm = "Q";

            // A folder with a matching child is expanded and kept visible.
            Assert.True(reports.IsExpanded);
            Assert.True(reports.IsVisible);
            Assert.Equal(new[] { "q1.pdf", "Q2.pdf" }, list.GetAllItems().Where(i => i.IsVisible).Select(i => i.Name).ToArray());

            // Select-all while filtered checks only q1 and Q2. Clearing the filter afterwards
            // keeps notes.pdf unchecked.
            list.Root.IsChecked = true;
            list.SearchTerm = "";

            Assert.Equal(new[] { "q1.pdf", "Q2.pdf" }, Selected(list));
        }

        [Fact]
        public void SearchTerm_WithNoMatchInAFolder_HidesTheFolder()
        {
            var list = Build(out var reports);

            list.SearchTerm = "notes";

            // A folder with no matching child is hidden along with its items.
            Assert.False(reports.IsVisible);
            Assert.Equal(new[] { "notes.pdf" }, list.GetAllItems().Where(i => i.IsVisible).Select(i => i.Name).ToArray());
        }
    }
}
