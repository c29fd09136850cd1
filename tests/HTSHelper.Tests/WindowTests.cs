/*
 * Window tests that create MainForm, show it, and reach its private controls by field name through
 * reflection. They set the controls as a user would and check defaults, the proposed output name,
 * the About dialog and the file written by Execute.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace HTSHelper.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Reads a private instance field of the form; a renamed field makes GetField return null,
        /// and the test then fails with an exception instead of a clear assertion.
        /// </summary>
        static T Control<T>(Form F, string Name)
        {
            return (T)F.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
        }

        [Fact]
        public void WindowOpensWithDefaultsAndProposesTheOutputName()
        {
            using (var Win = new MainForm())
            {
                Win.Show();
                Assert.Equal(0, Control<ComboBox>(Win, "ActionBox").SelectedIndex);
                Assert.Equal(0, Control<ComboBox>(Win, "InputFormatBox").SelectedIndex);
                Assert.Equal(0, Control<ComboBox>(Win, "OutputFormatBox").SelectedIndex);
                Assert.Equal("0.1", Control<ComboBox>(Win, "TTestLevelBox").Text);
                Assert.Equal(2, Control<NumericUpDown>(Win, "OutputPrecision").Value);

                // Entering an input name makes the window propose the output name for the default
                // action, without an extension, and pick input format index 1 for a .mtx name.
                Control<TextBox>(Win, "InputFileTextBox").Text = "plates.mtx";
                Assert.Equal("plates_MEA", Control<TextBox>(Win, "OutputFileTextBox").Text);
                Assert.Equal(1, Control<ComboBox>(Win, "InputFormatBox").SelectedIndex);
                Assert.True(Control<Button>(Win, "ExecuteButton").Enabled);
            }
        }

        [Fact]
        public void AboutButtonOpensTheDialog()
        {
            using (var Win = new MainForm())
            {
                Win.Show();
                Control<Button>(Win, "AboutButton").PerformClick();
                // The dialog is looked up among the application's open forms, and there must be
                // exactly one.
                AboutDialog About = Application.OpenForms.OfType<AboutDialog>().Single();
                Assert.True(About.Visible);
                Assert.Contains("HTSHelper utility. Version 1.0", Control<Label>(About, "AboutLabel").Text);
                Control<Button>(About, "OkButton").PerformClick();
                // Its OK button closes the dialog, so it is no longer among the open forms.
                Assert.Empty(Application.OpenForms.OfType<AboutDialog>());
            }
        }

        [Fact]
        public void ExecuteRunsTheChosenMethodAndWritesTheOutput()
        {
            string Folder = TestFiles.NewFolder();
            string Input = TestFiles.WriteCsv(Path.Combine(Folder, "plates.csv"), new double[,] { { 1, 2, 3, 4 }, { 5, 6, 7, 8 }, { 9, 10, 11, 12 }, { 13, 14, 15, 16 } });
            using (var Win = new MainForm())
            {
                Win.Show();
                // Index 6 is the action whose output carries the "_ZSCORE" suffix, as the file
                // read back below shows.
                Control<ComboBox>(Win, "ActionBox").SelectedIndex = 6;
                Control<TextBox>(Win, "InputFileTextBox").Text = Input;
                // Closes the message box that reports the result.
                var Closer = new Timer { Interval = 200 };
                // The timer ticks on the UI thread while the result message box runs its own loop,
                // and closes every open form except the main window.
                Closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(F => F != Win).ToList().ForEach(F => F.Close());
                Closer.Start();
                Control<Button>(Win, "ExecuteButton").PerformClick();
                Closer.Stop();
            }

            // Values 1 to 16: mean 8.5, sample SD sqrt(340 / 15).
            Dataset Data = TestFiles.Read(Path.Combine(Folder, "plates_ZSCORE.csv"), FileFormats.CsvData);
            // The output is written with the window's default precision of 2 decimals, so it is
            // compared to 2 places: (1 - 8.5) / 4.761 is about -1.575.
            Assert.Equal((1 - 8.5) / System.Math.Sqrt(340.0 / 15), Data[0, 0, 0], 2);
            Assert.Equal((16 - 8.5) / System.Math.Sqrt(340.0 / 15), Data[0, 3, 3], 2);
        }
    }
}
