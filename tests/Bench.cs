using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.Etms.MeasurementDrivers;
using Agilent.TMFramework.ComponentModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace M9430xCalibration.Tests
{
    /// <summary>
    /// A working directory with the shipped driving data and a simulated M9430x with its external
    /// analyzer and power sensor, on which modules run as RunAlgorithm runs them.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        /// <summary>
        /// Taken before the constructor changes the working directory, so Dispose can put it back.
        /// </summary>
        private readonly string mPreviousDirectory = Environment.CurrentDirectory;

        public Bench()
        {
            // A new GUID-named folder for each bench keeps runs from seeing each other's files.
            Directory = Path.Combine(Path.GetTempPath(), "M9430xCalibration.Tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Path.Combine(Directory, "csv"));
            // Working on copies lets a module or test rewrite the driving data without touching
            // the build output.
            foreach (string file in System.IO.Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "csv")))
                File.Copy(file, Path.Combine(Directory, "csv", Path.GetFileName(file)));
            // The working directory is process-wide, which is why the assembly turns off test
            // parallelization.
            Environment.CurrentDirectory = Directory;
            Dut = new SimulatedM9430x(Path.Combine(Directory, "dut"));
            SpectrumAnalyzer = new SimulatedAnalyzer(Dut.Source);
            PowerSensor = new PowerSensorWithEPM(Dut.Source);
        }

        public string Directory { get; }

        public SimulatedM9430x Dut { get; }

        public SimulatedAnalyzer SpectrumAnalyzer { get; }

        public PowerSensorWithEPM PowerSensor { get; }

        /// <summary>
        /// What the last run printed.
        /// </summary>
        public string Output { get; private set; }

        public SimulatedAnalyzer InternalAnalyzer
        {
            // Throws InvalidCastException if the unit's analyzer is not a SimulatedAnalyzer.
            get { return (SimulatedAnalyzer)Dut.Analyzer; }
        }

        /// <summary>
        /// Each property is "name=value". A property without '=' throws, a repeated name throws
        /// from ToDictionary, and "a=b=c" gives the value "b".
        /// </summary>
        public PrimaryOutcome Run(int operation, params string[] properties)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return RunAlgorithm.Program.RunOperation(operation,
                    properties.ToDictionary(property => property.Split('=')[0], property => property.Split('=')[1]),
                    Directory, Submodules);
            }
            finally
            {
                // Restoring in finally keeps the console and Output set even when the run throws.
                Console.SetOut(console);
                Output = output.ToString();
            }
        }

        /// <summary>
        /// Runs a module as the executive does, but twice between its setup and its cleanup, as a
        /// plan that repeats a step does; returns the outcome of the second run.
        /// </summary>
        public PrimaryOutcome RunTwice(TmrMeasurementModule module)
        {
            module.Site = new ExecutiveServices(module, Directory, Submodules);
            module.Assemble();
            module.Setup();
            module.Run();
            // The first run's outcome is discarded; only the repeat is judged.
            PrimaryOutcome outcome = module.Run();
            module.Cleanup();
            return outcome;
        }

        /// <summary>
        /// Fails when the file is still held open.
        /// </summary>
        public static void AssertClosed(string file)
        {
            // FileShare.None makes Open throw while any other handle to the file is open.
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        private Dictionary<string, object> Submodules
        {
            // A new dictionary on each read, so nothing a module does to it reaches the bench.
            get { return new Dictionary<string, object> { { "DUT", Dut }, { "SA", SpectrumAnalyzer }, { "PowerSensor", PowerSensor } }; }
        }

        public string Csv(string fileName)
        {
            return Path.Combine(Directory, "csv", fileName);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = mPreviousDirectory;
            // The recursive delete throws if a run left a file open.
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
