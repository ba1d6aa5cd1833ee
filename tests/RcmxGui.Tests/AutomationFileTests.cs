/*
 * Round-trips automation steps through a file by calling AutomationViewModel's private save and
 * load methods directly with storage files, so no picker is shown. The first test saves four
 * steps, one per dwell unit, and compares them after loading. The second loads a 5 ms row and
 * expects the step to be kept and the error reported.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using RcmxGui.ViewModels;
using Xunit;

namespace RcmxGui.Tests
{
    /// <summary>
    /// Saving and loading the automation step list, past the file pickers that the user answers
    /// </summary>
    public class AutomationFileTests
    {
        /// <summary>
        /// A headless Window supplies the storage provider that turns a temp path into an
        /// IStorageFile.
        /// </summary>
        private static async Task<IStorageFile> storageFile(string path)
        {
            return await new Window().StorageProvider.TryGetFileFromPathAsync(path);
        }

        private static Task call(AutomationViewModel automation, string method, IStorageFile file)
        {
            // Finds a non-public instance method by name and invokes it with the file; the cast
            // expects it to return a Task.
            return (Task)typeof(AutomationViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(automation, new object[] { file });
        }

        [AvaloniaFact]
        public async Task StepsInEveryUnitLoadBackAsTheyWereSaved()
        {
            string path = System.IO.Path.GetTempFileName();
            Session session = new Session();
            AutomationViewModel automation = session.Main.MyAutomationViewModel;
            string[] units = { "ms", "s", "min", "hour" };
            foreach (string unit in units)
            {
                automation.AddStep.Execute(null);
                AutomationStepViewModel step = automation.AutomationSteps.Last();
                // After each AddStep the count is 1, 2, 3, then 4, so the steps take modules 1 to
                // 4 in turn.
                step.SelectedModule = session.Main.ActiveService.ModuleList[automation.AutomationSteps.Count];
                step.SelectedPath = step.Paths.Last();
                step.Units = unit;
                // The ms step gets 500 and the others get 5, so every step is at least 100 ms.
                step.DwellTime = "5" + (unit == "ms" ? "00" : "");
            }
            string[] saved = automation.AutomationSteps.Select(s => $"{s.StepNumber},{s.Address},{s.SelectedPath.Alias},{s.Units},{s.DwellTime}").ToArray();
            await call(automation, "saveAutomationFile", await storageFile(path));
            // Clearing first makes sure the compared steps come from the file.
            automation.ClearSteps.Execute(null);

            await call(automation, "loadAutomationFile", await storageFile(path));

            Assert.Equal(saved, automation.AutomationSteps.Select(s => $"{s.StepNumber},{s.Address},{s.SelectedPath.Alias},{s.Units},{s.DwellTime}"));
            Assert.Empty(session.Errors);
        }

        [AvaloniaFact]
        public async Task ARowUnder100MillisecondsIsReportedAndKept()
        {
            string path = System.IO.Path.GetTempFileName();
            // One header line and one row whose 5 ms is below the 100 ms minimum.
            File.WriteAllText(path, "Address,Module,Path,Units,Dwell Time\n1,Switch 1,Port 2,ms,5\n");
            Session session = new Session();
            AutomationViewModel automation = session.Main.MyAutomationViewModel;

            await call(automation, "loadAutomationFile", await storageFile(path));

            Assert.Equal("5", Assert.Single(automation.AutomationSteps).DwellTime);
            Assert.Equal(new[] { "Step 1 dwell time is invalid. Must be integer value and greater than or equal to 100ms." }, session.Errors);
        }
    }
}
