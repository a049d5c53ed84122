using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so that MonoWpfShells.Register can carry [ModuleInitializer]; the compiler
    /// finds this attribute by its full name, which is why it sits in
    /// System.Runtime.CompilerServices.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace TordeZo.BuildingAcoustics.Tests
{
    /// <summary>
    /// Starts the stand-ins of stubs/ for one test (sound level meters on pseudo-terminals, the PA3
    /// amplifier), lists the meters' ports in the registry keys the scan reads (Mono keeps its own
    /// registry, under MONO_REGISTRY_PATH), and ends and removes all of it on Dispose.
    /// </summary>
    internal sealed class RemoteRig : IDisposable
    {
        /// <summary>
        /// Each rig gets its own directory: the "N" format gives 32 hex digits without dashes, so
        /// two rigs never share port paths. Dispose deletes the directory recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "remote-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A port's index in this list is both the number in its file name and its index in the
        /// registry, so the ports are registered in the order they were made.
        /// </summary>
        private readonly List<string> _ports = new List<string>();
        private readonly List<StandIn> _standIns = new List<StandIn>();
        private readonly List<Process> _silentPorts = new List<Process>();
        /// <summary>
        /// This is static and keyed by process ID, so all rigs in one test run share it. Each rig's
        /// Dispose deletes it, and the next rig starts without the previous rig's keys.
        /// </summary>
        private static readonly string RegistryDir = Path.Combine(Path.GetTempPath(), "remote-tests-registry-" + Process.GetCurrentProcess().Id);

        /// <summary>
        /// A static constructor runs before the first RemoteRig is made, so the variable is set
        /// before any rig writes registry keys.
        /// </summary>
        static RemoteRig()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryDir);
            // Outside Mono the Mono.Runtime type does not exist, so only the environment variable
            // is set and the dllmap calls are skipped.
            if (Type.GetType("Mono.Runtime") == null) return;
            // Mono 6.8 fails to open a pseudo-terminal as a serial port: setting DTR asks for the
            // modem lines, which a pseudo-terminal lacks (ENOTTY on Linux 5.13+, mono/mono#21203).
            // Later Mono skips the modem lines there; this maps its set_signal to a call without
            // effect that reports success, and leaves the rest of MonoPosixHelper as it is.
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", "set_signal", "libc.so.6", "getpid");
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", null, "libMonoPosixHelper.so", null);
        }

        /// <summary>
        /// "__Internal" binds to symbols of the running executable, which here is the Mono
        /// runtime's own mono_dllmap_insert. The static constructor calls it only after confirming
        /// Mono.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        public RemoteRig() { Directory.CreateDirectory(_dir); }

        /// <summary>A meter stand-in with firmware 3.25 on a new port.</summary>
        public StandIn Meter(string serial, string options = "", string micType = "", int micSerial = 0)
        {
            // The firmware argument is the resource signature followed by "3.25", which the scan
            // test reads back as FwVer "3.25". The options are quoted so that an empty list still
            // passes as one argument, as --options "".
            var port = NewPort();
            return Start("SoundLevelMeter/sound_level_meter.py", $"--port {port} --serial {serial} " +
                $"--firmware {Properties.Resources.fwSignature}3.25 --options \"{options}\" --mic-type \"{micType}\" --mic-serial {micSerial}");
        }

        /// <summary>A new port with nothing on the other side, so it answers nothing.</summary>
        public void SilentPort()
        {
            var port = NewPort();
            // socat links two pseudo-terminal ends, the port path and "<port>.other". Nothing
            // reads the .other end, so whatever the scan writes to the port gets no reply.
            _silentPorts.Add(Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={port}.other") { UseShellExecute = false }));
            // This waits up to 100 × 50 ms = 5 s for the link to appear, then carries on whether
            // or not it did.
            for (var i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(50);
        }

        public StandIn Pa3() => Start("PA3Amplifier/pa3_amplifier.py", string.Empty);

        /// <summary>Lists the ports made so far as FTDI serial ports, each FriendlyName being the port path.</summary>
        public void RegisterPorts()
        {
            // On Mono these HKLM writes land in files under MONO_REGISTRY_PATH. Every port is
            // listed, silent ones included: for meter, silent, meter, the values "0", "1" and "2"
            // name FTDIBUS_STANDIN0 to 2, and port1 is the silent one.
            using (var serialComm = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                // MaximumPortNumber holds the port count, which is 3 in the example above.
                serialComm.SetValue("MaximumPortNumber", _ports.Count, RegistryValueKind.DWord);
                for (var i = 0; i < _ports.Count; i++)
                {
                    serialComm.SetValue(i.ToString(), "FTDIBUS_STANDIN" + i);
                    // FriendlyName holds the full pseudo-terminal path rather than a COM name.
                    using (var device = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\FTDIBUS_STANDIN" + i + @"\0000"))
                        device.SetValue("FriendlyName", _ports[i]);
                }
            }
        }

        public void Dispose()
        {
            // Passing false stops DeleteSubKeyTree from throwing when a key is missing, so Dispose
            // also works for a rig that never called RegisterPorts, such as the PA3-only test.
            Registry.LocalMachine.DeleteSubKeyTree(@"HARDWARE\DEVICEMAP\SERIALCOMM", false);
            for (var i = 0; i < _ports.Count; i++)
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\USB\FTDIBUS_STANDIN" + i, false);
            foreach (var standIn in _standIns) standIn.Dispose();
            foreach (var socat in _silentPorts) { socat.Kill(); socat.WaitForExit(5000); socat.Dispose(); }
            Directory.Delete(_dir, true);
            if (Directory.Exists(RegistryDir)) Directory.Delete(RegistryDir, true);
        }

        private string NewPort()
        {
            // The name comes from the current count: the first port is "port0", the next "port1".
            _ports.Add(Path.Combine(_dir, "port" + _ports.Count));
            return _ports.Last();
        }

        private StandIn Start(string script, string arguments)
        {
            var standIn = new StandIn(FindStub(script), arguments);
            _standIns.Add(standIn);
            if (!standIn.WaitFor("ready", 10000)) throw new TimeoutException(script + " did not start");
            return standIn;
        }

        private static string FindStub(string script)
        {
            // The search walks up from the test binaries directory towards the root, and the
            // nearest ancestor holding stubs/<script> wins.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "stubs", script);
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException(script);
        }
    }

    /// <summary>A stand-in process; its stdout lines are kept as its log.</summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// OutputDataReceived fires on a background thread while the test reads Lines, so every
        /// access to this list takes its lock.
        /// </summary>
        private readonly List<string> _lines = new List<string>();

        public StandIn(string script, string arguments)
        {
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("python3", $"\"{script}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true }
            };
            // A null Data value marks the end of the stream and is not logged.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.Start();
            // Without BeginOutputReadLine after Start, no OutputDataReceived events are raised.
            _process.BeginOutputReadLine();
        }

        /// <summary>
        /// Each read returns a fresh copy taken under the lock, so callers can enumerate it while
        /// more output arrives.
        /// </summary>
        public List<string> Lines { get { lock (_lines) return _lines.ToList(); } }

        /// <summary>
        /// This polls every 20 ms and stops early when the process exits. The match is on a whole
        /// line, so "ready" does not match "ready!". The check after the loop still counts a line
        /// that arrived just before exit or the deadline.
        /// </summary>
        public bool WaitFor(string line, int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Lines.Contains(line) && !_process.HasExited && DateTime.Now < end) Thread.Sleep(20);
            return Lines.Contains(line);
        }

        public void Dispose()
        {
            // The HasExited check skips Kill for a process that has already ended; the wait that
            // follows allows up to 5 s.
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit(5000);
            _process.Dispose();
        }
    }

    /// <summary>
    /// WPF is not there under Mono. The program's assembly carries a WPF attribute (ThemeInfo),
    /// which Mono's resource lookup reads, the meter's state colours are WPF brushes, and the
    /// licence check's class holds the main view (a UserControl) in a field, and the value converters
    /// implement IValueConverter. This supplies the few WPF types the code below the windows
    /// touches as empty shells, built when Mono asks for the WPF assemblies.
    /// </summary>
    internal static class MonoWpfShells
    {
        /// <summary>
        /// Assemblies are cached by simple name, so a repeated request returns the same assembly
        /// object and the types taken from it stay identical.
        /// </summary>
        private static readonly Dictionary<string, Assembly> Built = new Dictionary<string, Assembly>();

        /// <summary>
        /// The method runs when the test module loads, so the handler is in place before any test
        /// touches the program's assembly.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // Off Mono the handler is never added, and the real WPF assemblies load.
            if (Type.GetType("Mono.Runtime") != null) AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is kept, so a request for any version, culture or key of these
            // assemblies matches.
            var name = new AssemblyName(args.Name).Name;
            // Resolution can fire on several threads; doing the lookup and the store under one
            // lock builds each assembly once.
            lock (Built)
            {
                if (Built.TryGetValue(name, out var built)) return built;
                // The assembly exists only in memory. For names other than the two below, null
                // lets resolution fail as it would without the handler.
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                var module = assembly.DefineDynamicModule(name);
                if (name == "PresentationFramework")
                {
                    // The constructor's parameter types must be this enum, so the enum is created
                    // first and its created type goes into the signature.
                    var location = module.DefineEnum("System.Windows.ResourceDictionaryLocation", TypeAttributes.Public, typeof(int));
                    location.DefineLiteral("None", 0);
                    location.DefineLiteral("SourceAssembly", 1);
                    location.DefineLiteral("ExternalAssembly", 2);
                    var locationType = location.CreateTypeInfo();
                    var themeInfo = module.DefineType("System.Windows.ThemeInfoAttribute", TypeAttributes.Public, typeof(Attribute));
                    // The constructor ignores both of its arguments and only calls Attribute's
                    // parameterless constructor, which is protected; hence the NonPublic lookup.
                    var il = themeInfo.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { locationType, locationType }).GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null));
                    il.Emit(OpCodes.Ret);
                    themeInfo.CreateTypeInfo();
                    // UserControl is a plain class derived from object with a public constructor,
                    // enough to serve as a field type.
                    var userControl = module.DefineType("System.Windows.Controls.UserControl", TypeAttributes.Public);
                    userControl.DefineDefaultConstructor(MethodAttributes.Public);
                    userControl.CreateTypeInfo();
                    module.DefineType("System.Windows.Markup.IStyleConnector", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateTypeInfo();
                    // Convert and ConvertBack are declared abstract, virtual and new-slot, with
                    // WPF's four parameters and object result, so the program's converters find
                    // matching slots to implement when their types load.
                    var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
                    foreach (var method in new[] { "Convert", "ConvertBack" })
                        converter.DefineMethod(method, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                            typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(System.Globalization.CultureInfo) });
                    converter.CreateTypeInfo();
                }
                else if (name == "PresentationCore")
                {
                    // The protected parameterless constructor is what allows SolidColorBrush to
                    // derive from Brush.
                    var brush = module.DefineType("System.Windows.Media.Brush", TypeAttributes.Public | TypeAttributes.Abstract);
                    brush.DefineDefaultConstructor(MethodAttributes.Family);
                    var brushType = brush.CreateTypeInfo();
                    var solid = module.DefineType("System.Windows.Media.SolidColorBrush", TypeAttributes.Public, brushType);
                    solid.DefineDefaultConstructor(MethodAttributes.Public);
                    var solidType = solid.CreateTypeInfo();
                    var brushes = module.DefineType("System.Windows.Media.Brushes", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                    // Only these four colours exist. Each is a static get_<colour> method
                    // returning a new SolidColorBrush on every call; compiled property reads call
                    // these methods by name and signature.
                    foreach (var colour in new[] { "Gray", "DarkRed", "Green", "RoyalBlue" })
                    {
                        var il = brushes.DefineMethod("get_" + colour, MethodAttributes.Public | MethodAttributes.Static, solidType, Type.EmptyTypes).GetILGenerator();
                        il.Emit(OpCodes.Newobj, solidType.GetConstructor(Type.EmptyTypes));
                        il.Emit(OpCodes.Ret);
                    }
                    brushes.CreateTypeInfo();
                    var commands = module.DefineType("System.Windows.Input.CommandManager", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                    // InvalidateRequerySuggested returns at once and does nothing.
                    commands.DefineMethod("InvalidateRequerySuggested", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
                    commands.CreateTypeInfo();
                }
                else return null;
                // Only the two WPF names reach this line and are cached.
                return Built[name] = assembly;
            }
        }
    }
}
