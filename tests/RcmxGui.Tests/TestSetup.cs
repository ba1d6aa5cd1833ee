using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using RcmxGui;
using RcmxGui.Models;
using RcmxGui.ViewModels;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(RcmxGui.Tests.TestAppBuilder))]
// The stand-in device listens on fixed ports, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RcmxGui.Tests
{
    public class TestAppBuilder
    {
        /// <summary>
        /// The assembly attribute makes the headless runner call this builder, and UseReactiveUI
        /// ties ReactiveUI scheduling to Avalonia's UI thread.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .UseReactiveUI();
    }

    /// <summary>
    /// The program's main view model, with the error dialog answered by the test
    /// </summary>
    internal sealed class Session
    {
        public MainViewModel Main { get; } = new MainViewModel();
        public List<string> Errors { get; } = new List<string>();

        public Session()
        {
            // Every error is appended and answered with true, so tests can check the count and
            // text while the calling code carries on.
            Main.ErrorDialog.RegisterHandler(context =>
            {
                Errors.Add(context.Input);
                context.SetOutput(true);
            });
        }

        /// <summary>
        /// Adds a LAN device through the Add dialog, as the user fills it in
        /// </summary>
        public async Task AddLanDevice(string protocol, string port, string password, string ipAddress = "127.0.0.1")
        {
            AddInstrumentViewModel input = new AddInstrumentViewModel { IpAddress = ipAddress, Protocol = protocol };
            input.Port = port;
            input.Password = password;
            input.SshLogin = "admin";
            // The handler is disposed after OnAddDevice, so a later Add dialog is not answered
            // with this input.
            using (Main.AddInstrumentDialog.RegisterHandler(context => context.SetOutput(input)))
            {
                await Main.OnAddDevice();
            }
        }

        public static async Task Until(Func<bool> condition)
        {
            // This polls every 10 ms for up to 500 tries, about 5 s. The final assert turns a
            // timeout into a failure instead of a hang, and a condition that is already true
            // returns at once.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                await Task.Delay(10);
            }
            Assert.True(condition());
        }
    }

    /// <summary>
    /// Runs the stand-in switch controller of stubs/device for one test
    /// </summary>
    internal sealed class StandInDevice : IDisposable
    {
        public const string Password = "switch";
        private readonly Process process;

        public StandInDevice()
        {
            string root = AppContext.BaseDirectory;
            // The search climbs from the test output folder until a parent holds
            // stubs/device/device.js.
            while (!File.Exists(System.IO.Path.Combine(root, "stubs", "device", "device.js")))
            {
                root = Directory.GetParent(root)!.FullName;
            }
            // The variable is set on the test process, and the started child inherits it.
            Environment.SetEnvironmentVariable("RCMX_DISCOVERY_ADDRESS", "127.0.0.1");
            ProcessStartInfo start = new ProcessStartInfo("node", "device.js")
            {
                WorkingDirectory = System.IO.Path.Combine(root, "stubs", "device"),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            CountdownEvent listening = new CountdownEvent(4);
            process = Process.Start(start)!;
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains(" on 127.0.0.1") && !listening.IsSet)
                {
                    listening.Signal();
                }
            };
            process.BeginOutputReadLine();
            Stopwatch waited = Stopwatch.StartNew();
            // Waiting in 100 ms slices lets an early exit or the 30 s limit be noticed; either one
            // kills the process and reports its error output.
            while (!listening.Wait(100))
            {
                if (process.HasExited || waited.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Dispose();
                    throw new InvalidOperationException("The stand-in device did not start: " + process.StandardError.ReadToEnd());
                }
            }
        }

        public void Dispose()
        {
            // The whole process tree is killed, and waiting for exit ensures it has ended before
            // the next test starts another device on the same ports.
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
