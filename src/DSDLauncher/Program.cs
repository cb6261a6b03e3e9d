/*
 * Rebuilds a DSDPlus command line so audio devices can be given by name, then starts DSDPlus.exe
 * from the current folder with that line. Main first hooks assembly resolution to embedded
 * resources, then fills the two static device lists from the NAudio wave-in and wave-out
 * capabilities. Each argument is then rewritten: -i and -o names become device numbers, other dash
 * or ">" options pass through, and anything else is quoted as a filename. The rebuilt line is
 * passed to DSDPlus without waiting for it to exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NAudio.Wave;
using System.Reflection;

namespace DSDLauncher
{
    class Program
    {
        /// <summary>
        /// Filled once by GetRecordingDevices and read only by the -i loop in Main.
        /// </summary>
        static ObservableCollection<AudioSources> _AudioRecordingSources = new ObservableCollection<AudioSources>();
        static ObservableCollection<AudioSources> _AudioPlaybackSources = new ObservableCollection<AudioSources>();
        static string DSDFilename = "DSDPlus.exe";

        static void Main(string[] args)
        {
            // Registered before the device queries so the NAudio types they use can be supplied
            // from the embedded resources by CurrentDomain_AssemblyResolve.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            string txt = "";

            Console.WriteLine(string.Format("DSDLauncher 1.0"));

            // Devices must be listed before parsing, because the -i and -o rewrites look names up
            // in these lists.
            GetRecordingDevices();
            GetPlaybackDevices();

            if (args == null)
            {
                help();
                Environment.Exit(0);
            }
            if (args.Length < 1)
            {
                help();
                Environment.Exit(0);
            }
            else
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    if (arg.StartsWith("-i"))
                    {
                        //replace with any audio input with number
                        string reparg = arg;

                        bool found = false;
                        foreach (var device in _AudioRecordingSources)
                        {
                            // Prefix match on the text after "-i", ignoring case, so the
                            // shell-unquoted argument "-iLine 1 (Virtual Audio Cable)" matches
                            // that product name. If several devices match, the last one in the
                            // list sets reparg, since each match rebuilds it from arg.
                            if (arg.Remove(0,2).StartsWith(device.ProductName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Regex.Escape is needed because product names contain
                                // parentheses. Group $2 keeps any text after the name, so for
                                // device number 3 "-iLine 1 (Virtual Audio Cable)" becomes "-i3".
                                reparg = Regex.Replace(arg, string.Format(@"-i({0})(.*)", Regex.Escape(device.ProductName)), string.Format("-i{0}$2", device.devicenumber.ToString()), RegexOptions.IgnoreCase);
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            // The argument is still passed on unchanged, so a numeric form such as
                            // "-i2" keeps working with only this message.
                            Console.WriteLine(string.Format("No input audio device match was found for \"{0}\"", arg.Remove(0, 2)));
                        }
                        txt = string.Format("{0}{1} ", txt, reparg);
                    }
                    else if (arg.StartsWith("-o"))
                    {
                        //replace softare audio out with number
                        string reparg = arg;

                        bool found = false;
                        foreach (var device in _AudioPlaybackSources)
                        {
                            // Same rewrite as the input case, but for playback devices after "-o".
                            if (reparg.Remove(0, 2).StartsWith(device.ProductName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                reparg = Regex.Replace(arg, string.Format(@"-o({0})(.*)", Regex.Escape(device.ProductName)), string.Format("-o{0}$2", device.devicenumber.ToString()), RegexOptions.IgnoreCase);
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            Console.WriteLine(string.Format("No output audio device match was found for \"{0}\"", arg.Remove(0, 2)));
                        }
                        txt =string.Format( "{0}{1} ", txt, reparg);
                    }
                    else if (arg.StartsWith("-") || arg.StartsWith(">"))
                    {
                        //Other option, unchanged
                        txt = string.Format("{0}{1} ", txt,arg);
                    }
                    else
                    {
                        //Filename, quoted
                        txt = string.Format("{0}\"{1}\" ", txt, arg);
                    }

                }
            }

            // Every branch appends a trailing space, so trimming removes the last one before the
            // line is used.
            txt = txt.Trim(' ');

            // Relative path, so DSDPlus.exe is looked up in the process's current working
            // directory.
            if (File.Exists(DSDFilename))
            {
                Console.WriteLine(string.Format("Starting DSDPlus: [{0} {1}]", DSDFilename, txt));
                Process P = new Process();
                P.StartInfo = new ProcessStartInfo { FileName = DSDFilename, Arguments = txt };
                P.Start();
            }
            else
            {
                Console.WriteLine(string.Format("Unable to find {0} in the current folder", DSDFilename));
                Console.WriteLine(string.Format("{0} must be in the same folder as DSDLauncher", DSDFilename));
            }
        }

        public class AudioSources
        {
            /// <summary>
            /// NAudio device index plus one, so NAudio device 0 is written into the command line as
            /// 1.
            /// </summary>
            public int devicenumber { get; set; }
            public string ProductName { get; set; }
            public Guid ProductGUID { get; set; }
            public int Channels { get; set; }
        }

        public static void GetRecordingDevices()
        {
            for (int n = 0; n < WaveIn.DeviceCount; n++)
            {
                // Reads the capabilities of device n once for each of the three fields.
                _AudioRecordingSources.Add(new AudioSources()
                {
                    devicenumber = n + 1,
                    ProductName = WaveIn.GetCapabilities(n).ProductName,
                    ProductGUID = WaveIn.GetCapabilities(n).ProductGuid,
                    Channels = WaveIn.GetCapabilities(n).Channels
                });
            }
            // Devices are added in ascending index order, so this sort keeps that order and
            // replaces the collection with a new instance.
            _AudioRecordingSources = new ObservableCollection<AudioSources>(_AudioRecordingSources.OrderBy(i => i.devicenumber));
        }
        public static void GetPlaybackDevices()
        {
            for (int n = 0; n < WaveOut.DeviceCount; n++)
            {
                _AudioPlaybackSources.Add(new AudioSources()
                {
                    devicenumber = n + 1,
                    ProductName = WaveOut.GetCapabilities(n).ProductName,
                    ProductGUID = WaveOut.GetCapabilities(n).ProductGuid,
                    Channels = WaveOut.GetCapabilities(n).Channels
                });
            }
            _AudioPlaybackSources = new ObservableCollection<AudioSources>(_AudioPlaybackSources.OrderBy(i => i.devicenumber));
        }
        /// <summary>
        /// Shown when no arguments are given; Main exits right after it without starting DSDPlus.
        /// </summary>
        public static void help()
        {
            Console.WriteLine("");
            Console.WriteLine(string.Format("No DSD parameters specified"));
            Console.WriteLine("");
            Console.WriteLine(string.Format("DSDLauncher allows you to pass in the audio input and output devices using the device name instead of device number."));
            Console.WriteLine(string.Format("The device number can change when you add or remove hardware, the device name will not change"));
            Console.WriteLine("");
            Console.WriteLine(string.Format("DSDLauncher accepts all DSDPlus command line options and will convert device names into device numbers. It will then start DSDPlus automatically"));
            Console.WriteLine(string.Format("Enclose the device name in double quotes."));
            Console.WriteLine("");
            Console.WriteLine(string.Format("Example: DSDLauncher.exe -i\"Line 1 (Virtual Audio Cable)\" -o\"Line 2 (Virtual Audio Cable)\" -f1 -e -O NUL"));
         }
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Strips the version and culture part or a ".dll" suffix, so "NAudio, Version=..." and
            // "NAudio.dll" both become "NAudio".
            string assemblyName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");

            // the ResourceManager expects . as _
            assemblyName = assemblyName.Replace(".", "_");

            // Satellite resource assembly requests are answered with null, so the runtime handles
            // them without the embedded lookup below.
            if (assemblyName.EndsWith("_resources"))
                return null;

            // Looks in the Properties.Resources of this assembly, where names use underscores in
            // place of dots, for example "Foo_Bar" for "Foo.Bar".
            ResourceManager rm = new ResourceManager(typeof(Program).Namespace + ".Properties.Resources", Assembly.GetExecutingAssembly());

            return Assembly.Load((byte[])rm.GetObject(assemblyName));
        }
    }
}
