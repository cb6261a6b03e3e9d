/*
 * Runs the built launcher as a mono child process and checks what it prints and its exit code.
 * Each test gets its own empty working folder, and the launcher sees the device lists set in Run.
 * Launch places DSDPlus.exe from the stubs folder in that working folder before running, so the
 * test can read the command line the launcher builds and the arguments that arrive.
 */
using System.Diagnostics;
using Xunit;

namespace DSDLauncher.Tests
{
    // Each test starts the built DSDLauncher.exe under mono, as a user would, from a folder of its own,
    // with the audio devices that the winmm stand-in (stubs/libwinmm.so) lists from WINMM_IN and WINMM_OUT.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Climbs five levels from the test build folder to reach the stubs folder, so it depends
        /// on the usual bin/configuration/framework output layout.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        /// <summary>
        /// The name of the folder above the framework folder, such as Debug, so the launcher built
        /// in the same configuration is the one tested.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        static readonly string BuiltExe = Path.Combine(Stubs, "../src/DSDLauncher/bin", Configuration, "net48/DSDLauncher.exe");

        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts in a fresh empty
        /// folder, which Dispose removes with its contents.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("dsdlauncher-").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        void CopyHere(string file) => File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

        (string Output, int ExitCode) Run(string exe, params string[] args)
        {
            var start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(exe);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            // Lets native calls made under mono find libwinmm.so in the stubs folder.
            start.Environment["LD_LIBRARY_PATH"] = Stubs;
            // Devices are separated by semicolons and numbered from 1 in this order, so Microphone
            // (USB) is input 2.
            start.Environment["WINMM_IN"] = "Line 1 (Virtual Audio Cable);Microphone (USB)";
            start.Environment["WINMM_OUT"] = "Speakers (Realtek);Line 2 (Virtual Audio Cable)";
            using var process = Process.Start(start)!;
            // Reads all output before waiting, so a child that fills the pipe cannot block on a
            // parent that is still waiting for it to exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (output, process.ExitCode);
        }

        // with the DSDPlus.exe stand-in in the current folder, so that the command line it is handed is printed
        string Launch(params string[] args)
        {
            CopyHere(Path.Combine(Stubs, "DSDPlus.exe"));
            return Run(BuiltExe, args).Output;
        }

        [Fact]
        public void NoArgumentsPrintsTheHelpAndExitsWithZero()
        {
            var (output, exitCode) = Run(BuiltExe);
            Assert.Equal(0, exitCode);
            Assert.StartsWith("DSDLauncher 1.0", output);
            Assert.Contains("Example: DSDLauncher.exe -i\"Line 1 (Virtual Audio Cable)\"", output);
        }

        [Fact]
        public void InputDeviceNameBecomesItsNumberWhateverItsCaseKeepingWhatFollows()
        {
            // The lowercase name still matches input 2, and the trailing x stays after the number.
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -i2x]", Launch("-imicrophone (USB)x"));
        }

        [Fact]
        public void OutputDeviceNameBecomesItsNumber()
        {
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -o2]", Launch("-oLine 2 (Virtual Audio Cable)"));
        }

        [Fact]
        public void UnknownDeviceNameIsReportedAndPassedOnAsItWas()
        {
            var output = Launch("-iSpeakers (Realtek)", "-oNowhere");
            Assert.Contains("No input audio device match was found for \"Speakers (Realtek)\"", output);
            Assert.Contains("No output audio device match was found for \"Nowhere\"", output);
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -iSpeakers (Realtek) -oNowhere]", output);
        }

        [Fact]
        public void OptionsArePassedOnUnchangedAndFileNamesQuoted()
        {
            // Arguments starting with - or > pass through unchanged, and any other argument is
            // quoted.
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -f1 >log.txt \"rec.wav\"]", Launch("-f1", ">log.txt", "rec.wav"));
        }

        [Fact]
        public void StartsDSDPlusFromTheCurrentFolderWithTheArguments()
        {
            var output = Launch("-f1", "my rec.wav");
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -f1 \"my rec.wav\"]", output);
            // The newline after each value shows that each argument arrived on its own, with the
            // space in the name kept.
            Assert.Contains("DSDPlus stand-in received: -f1\n", output);
            Assert.Contains("DSDPlus stand-in received: my rec.wav\n", output);
        }

        [Fact]
        public void WithoutDSDPlusInTheCurrentFolderSaysItCantBeFound()
        {
            // DSDPlus.exe is never copied here, so the working folder lacks it.
            var output = Run(BuiltExe, "-f1").Output;
            Assert.Contains("Unable to find DSDPlus.exe in the current folder", output);
            Assert.DoesNotContain("Starting DSDPlus", output);
        }

        [Fact]
        public void RunsAloneLoadingNAudioFromItsOwnResources()
        {
            // The launcher is copied with no NAudio assembly beside it, so this passes only if
            // NAudio loads from the launcher's embedded resources.
            CopyHere(BuiltExe);
            CopyHere(Path.Combine(Stubs, "DSDPlus.exe"));
            var output = Run(Path.Combine(folder, "DSDLauncher.exe"), "-iLine 1 (Virtual Audio Cable)").Output;
            Assert.Contains("Starting DSDPlus: [DSDPlus.exe -i1]", output);
        }
    }
}
