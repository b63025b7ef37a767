using System;
using System.Reflection;
using ObreLix.Services;
using ObreLix.ViewModels.Dialog;
using Program.Tests.ObreLixReview;
using QualeZo.Models;
using Xunit;

namespace Program.Tests.ObreLix
{
    /// <summary>
    /// The custom tickmark dialog over the TickmarkStampService that AppHostProvider registers. Its OK
    /// command is a RelayCommand&lt;Window&gt;, which loads WPF, so the test runs the two steps that
    /// command runs before closing the window, IsValid and Save, by name.
    /// </summary>
    public class CustomTickmarkDialogTests
    {
        private static object Step(NewCustomTickmarkDialogViewModel dialog, string step) =>
            typeof(NewCustomTickmarkDialogViewModel).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, null);

        [Fact]
        public void CustomTickmark_SavedAsCorrect_ComesBackAsCorrectAfterARestart()
        {
            var name = "Checked " + Guid.NewGuid().ToString("N")[..8];
            var item = new ReviewItem(ReviewType.MathematicalAccuracy, 10m, null, ReviewStatus.None, null, null);
            var dialog = new NewCustomTickmarkDialogViewModel(new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog()), item) { Name = name, Text = "RC" };

            // RadioButtonCorrect's command and parameter.
            dialog.StatusChanged.Execute(ReviewStatus.Accepted);
            Assert.True((bool)Step(dialog, "IsValid"), dialog.StatusErrorText);
            Step(dialog, "Save");

            var restarted = new TickmarkStampService(new ResourceService(), new ReviewChain.NoLog());
            var read = Assert.Single(restarted.GetCustomStampsByType(ReviewType.MathematicalAccuracy), s => s.Name == name);
            Assert.Equal(("RC", ReviewStatus.Accepted), (read.Text, read.Status));
            restarted.DeleteCustomStamp(read);
        }
    }
}
