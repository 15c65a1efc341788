/*
 * Drives bcl.exe end to end: the constructor gives each test a fresh temporary folder with a copy
 * of Unity.Runtime.dll, Bcl runs the tool under mono with that folder as working directory and
 * returns its exit code with stdout and stderr joined, and the asserts then read the files written
 * there. Relative outputs such as out/lib, cache and patched all land in that folder, which
 * Dispose deletes with everything in it. The tests cover usage and option errors, tool chain
 * checks, method listing, compiled output, the cache, assembly patching checked through Cecil and
 * reflection, and the +burstc server mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace Burst.Bcl.Tests
{
    // Each test runs the command line under mono, as its user would, in a fresh folder holding the test input
    // assembly (Unity.Runtime.dll, built from tests/001_Burst.TestInput).
    public class BclTests : IDisposable
    {
        /// <summary>
        /// A Linux X64 target that most calls append so that option checks other than the CPU one
        /// are reached; the first call in OptionRulesRejectWhatCannotBeBuilt leaves it out to get
        /// the target error.
        /// </summary>
        const string Cpu = "--platform=Linux --target=X64_SSE4";
        /// <summary>
        /// bcl.exe and the input assembly are both looked up next to the test assembly.
        /// </summary>
        static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every test instance gets its own
        /// folder name.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "bcl-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from an untouched copy of
        /// the input assembly.
        /// </summary>
        public BclTests()
        {
            Directory.CreateDirectory(_folder);
            File.Copy(Path.Combine(BinFolder, "Unity.Runtime.dll"), Path.Combine(_folder, "Unity.Runtime.dll"));
        }

        /// <summary>
        /// Recursive, so out, cache and patched go with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        (int exitCode, string output) Bcl(string arguments)
        {
            // The path to bcl.exe is quoted here, but arguments pass as given, so callers quote
            // any argument with spaces themselves, as the --method and +burstc calls do.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(BinFolder, "bcl.exe")}\" {arguments}")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Stderr is drained in the background while stdout is read, so a child that fills
                // the stderr pipe cannot block while this side waits on stdout.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // 120000 ms is two minutes; on timeout WaitForExit returns false and the test
                // fails instead of hanging.
                Assert.True(process.WaitForExit(120000), "bcl did not finish");
                // Stdout comes first and stderr after it, not interleaved, so Contains checks
                // search both streams.
                return (process.ExitCode, output + error.Result);
            }
        }

        string Read(string path) => File.ReadAllText(Path.Combine(_folder, path));

        [Fact]
        public void HelpAndBadOptionPrintTheUsageOfEveryOption()
        {
            var (exitCode, output) = Bcl($"--help {Cpu}");
            Assert.Equal(0, exitCode);
            Assert.Contains("Usage: bcl.exe", output);
            Assert.Contains("--root-assembly=VALUE", output);
            Assert.Contains("--target=VALUE", output);

            (exitCode, output) = Bcl($"--bogus {Cpu}");
            // An unknown option exits with 255 and still prints the full usage, which the
            // --cache-directory check confirms.
            Assert.Equal(255, exitCode);
            Assert.Contains("Unknown option `--bogus`", output);
            Assert.Contains("--cache-directory=VALUE", output);
        }

        [Fact]
        public void OptionRulesRejectWhatCannotBeBuilt()
        {
            Assert.Contains("You must specify a valid CPU target", Bcl("--assembly=Unity.Runtime.dll --type=Sample.MathFunctions").output);
            // LibraryPerJob output needs a root assembly to take its jobs from.
            Assert.Contains("you must set --root-assembly", Bcl($"--output-mode=LibraryPerJob {Cpu}").output);
            // The reverse rule: a cache directory with a root assembly is refused unless
            // LibraryPerJob is set.
            Assert.Contains("you must set --output-mode=LibraryPerJob", Bcl($"--root-assembly=Unity.Runtime.dll --cache-directory=cache {Cpu}").output);
        }

        [Fact]
        public void ValidateExternalToolChainExitsAsTheBackendAnswers()
        {
            Assert.Equal(0, Bcl($"--validate-external-tool-chain {Cpu}").exitCode);
            var (exitCode, output) = Bcl("--validate-external-tool-chain --platform=Android --target=ARMV8A_AARCH64");
            // The Android target is answered with exit code 1 and an error naming the platform.
            Assert.Equal(1, exitCode);
            Assert.Contains("Android", output);
        }

        [Fact]
        public void ListsTheMethodsOfATypeAndOfAnEncodedMethod()
        {
            var (exitCode, output) = Bcl($"--assembly=Unity.Runtime.dll --type=Sample.MathFunctions --only-list-methods {Cpu}");
            Assert.Equal(0, exitCode);
            // Splitting on '\n', dropping empty entries and trimming removes the trailing newline
            // and any '\r', leaving one line per listed method.
            var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
            Assert.Equal(3, lines.Length);
            // Each line reads "Unity.Runtime.dll, " followed by the encoded method, so cutting
            // that prefix leaves the form that --method= takes.
            var half = lines.Single(l => l.Contains("::Half(")).Substring("Unity.Runtime.dll, ".Length);

            (exitCode, output) = Bcl($"\"--method={half}\" --assembly-folder=. --only-list-methods {Cpu}");
            Assert.Equal(0, exitCode);
            // Round trip: listing the encoded method alone gives back exactly the line it came
            // from.
            Assert.Equal("Unity.Runtime.dll, " + half, output.Trim());
        }

        [Fact]
        public void CompilesATypeIntoOneLibraryWithListingAndLinkXml()
        {
            // --output is a base path; the tool adds .so, .txt and, in root runs, .o to it.
            var (exitCode, output) = Bcl($"--assembly=Unity.Runtime.dll --type=Sample.MathFunctions --output=out/lib --generate-link-xml=out/link.xml {Cpu}");
            Assert.Equal(0, exitCode);
            Assert.Contains("Compiled 1 library, containing 3 methods", output);
            // The .so written here is text with one "export burst_" line per compiled method, so 3
            // exports match the 3 methods reported.
            Assert.Equal(3, Read("out/lib.so").Split('\n').Count(l => l.StartsWith("export burst_")));
            Assert.Equal(3, Read("out/lib.txt").Split('\n').Count(l => l.StartsWith("--method=[Unity.Runtime]Sample.MathFunctions::")));
            // Only the DllImport method NativeScale is kept in link.xml; removing '\r' makes the
            // check independent of the line endings written.
            Assert.Contains("<type fullname=\"Sample.MathFunctions\">\n   <method name=\"NativeScale\"/>", Read("out/link.xml").Replace("\r", ""));
        }

        [Fact]
        public void RootAssemblyCompilesItsJobsAndBurstCompileStatics()
        {
            // A root assembly run compiles the job through its producer's
            // JobStruct<CountJob>.Execute and the statics carrying the compile attribute.
            var (exitCode, output) = Bcl($"--root-assembly=Unity.Runtime.dll --include-root-assembly-references --output=out/lib {Cpu}");
            Assert.Equal(0, exitCode);
            Assert.Contains("Compiled 1 library, containing 3 methods", output);
            var objectFile = Read("out/lib.o");
            Assert.Contains("Unity.Jobs.IJobExtensions/JobStruct`1<[Unity.Runtime]Sample.CountJob>::Execute(", objectFile);
            Assert.Contains("Sample.MathFunctions::Add(", objectFile);
            Assert.DoesNotContain("::Half(", objectFile);
        }

        [Fact]
        public void RootAssemblyMethodIsCompiledWithTheOptionsOfItsAttribute()
        {
            // Listing first confirms that Add is picked from the root assembly before its options
            // are checked in the listing file.
            var (exitCode, output) = Bcl($"--root-assembly=Unity.Runtime.dll --only-list-methods {Cpu}");
            Assert.Equal(0, exitCode);
            Assert.Contains("Sample.MathFunctions::Add(", output);

            Assert.Equal(0, Bcl($"--root-assembly=Unity.Runtime.dll --output=out/lib {Cpu}").exitCode);
            // The listing writes each group's options before its methods.
            var listing = Read("out/lib.txt").Split('\n');
            // Takes the lines before the first one naming the method and keeps the last
            // --float-mode= among them, the option of that method's group; for a listing
            // "--float-mode=Fast, Add, --float-mode=Default, Scaled", Add gives Fast and Scaled
            // gives Default. If no line names the method, FindIndex gives -1, Take yields nothing
            // and Last throws.
            string FloatModeOf(string method) => listing.Take(Array.FindIndex(listing, l => l.Contains(method))).Last(l => l.StartsWith("--float-mode=")).Trim();
            Assert.Equal("--float-mode=Fast", FloatModeOf("::Add("));
            // Scaled's attribute sets no options, so its group gets the default float mode.
            Assert.Equal("--float-mode=Default", FloatModeOf("::Scaled("));
        }

        [Fact]
        public void LinkXmlOfARootAssemblyHoldsOnlyItsExternalMethods()
        {
            Assert.Equal(0, Bcl($"--root-assembly=Unity.Runtime.dll --output=out/lib --generate-link-xml=out/link.xml {Cpu}").exitCode);
            // Only NativeScale appears, although the job and Add are compiled from the same
            // assembly too.
            Assert.Equal("<linker>\n <assembly fullname=\"Unity.Runtime\">\n  <type fullname=\"Sample.MathFunctions\">\n   <method name=\"NativeScale\"/>\n  </type>\n </assembly>\n</linker>\n",
                Read("out/link.xml").Replace("\r", ""));
        }

        [Fact]
        public void SecondRunOfARequestIsServedFromTheCache()
        {
            // LibraryPerJob writes one library for each of the three methods, and the cache
            // directory keeps them between runs.
            var arguments = $"--root-assembly=Unity.Runtime.dll --include-root-assembly-references=false --output-mode=LibraryPerJob --cache-directory=cache --output=out/lib {Cpu}";
            var (exitCode, output) = Bcl(arguments);
            Assert.Equal(0, exitCode);
            Assert.Contains("Compiled 3 libraries, containing 3 methods", output);
            // Two cache files for each of the three libraries.
            Assert.Equal(6, Directory.GetFiles(Path.Combine(_folder, "cache")).Length);

            // Removing out while keeping cache means every library must be copied back from the
            // cache on the second run.
            Directory.Delete(Path.Combine(_folder, "out"), true);
            (exitCode, output) = Bcl(arguments);
            Assert.Equal(0, exitCode);
            Assert.Contains("Compiled 3 libraries (3 from cache)", output);
            // Per-job libraries are named lib_burst_*.so from the --output base.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(_folder, "out"), "lib_burst_*.so").Length);
        }

        [Fact]
        public void PatchesCompiledMethodsAndMarshalsJobData()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "patched"));
            // --patch-assemblies-into writes a rewritten Unity.Runtime.dll into patched, which
            // must already exist; --enable-job-marshalling adds marshaler types for the job's
            // data.
            var (exitCode, output) = Bcl($"--root-assembly=Unity.Runtime.dll --include-root-assembly-references=false --patch-assemblies-into=patched --enable-job-marshalling --output=out/lib {Cpu}");
            Assert.Equal(0, exitCode);

            // The using block closes the module, and with it the file Cecil read, before the same
            // file is loaded by reflection below.
            using (var module = ModuleDefinition.ReadModule(Path.Combine(_folder, "patched", "Unity.Runtime.dll")))
            {
                var add = module.GetType("Sample.MathFunctions").Methods.Single(m => m.Name == "Add");
                // Add is rewritten into a P/Invoke on lib.so, whose entry point is one of the
                // burst_ exports.
                Assert.True(add.IsPInvokeImpl);
                Assert.Equal("lib.so", add.PInvokeInfo.Module.Name);
                Assert.StartsWith("burst_", add.PInvokeInfo.EntryPoint);

                var job = module.GetType("Sample.CountJob");
                // GetExecuteMethod_Gen, which returned null, now loads a function pointer to a
                // method of __Burst__.PInvokeStorage.
                Assert.Contains(job.Methods.Single(m => m.Name == "GetExecuteMethod_Gen").Body.Instructions, i => i.OpCode == OpCodes.Ldftn && ((MethodReference)i.Operand).DeclaringType.FullName == "__Burst__.PInvokeStorage");
                // int + bool (marshalled as a byte), aligned to 4.
                Assert.Contains(job.Methods.Single(m => m.Name == "GetUnmanagedJobSize_Gen").Body.Instructions, i => i.OpCode == OpCodes.Ldc_I4_8);
                // The marshaler for Sample.CountJob lives under __Burst__.BurstMarshallingTypes,
                // with the dots of the type name turned into underscores.
                var marshaler = module.GetType("__Burst__.BurstMarshallingTypes.Sample_CountJob_Marshaler");
                // bool Done is stored as a byte, giving the 8-byte layout checked above and used
                // below.
                Assert.Equal("System.Byte", marshaler.Fields.Single(f => f.Name == "Done").FieldType.FullName);
            }

            // The job system hands the job's wrapper (here JobStruct<CountJob>) to the delegates that the job's getters return.
            var countJob = Activator.CreateInstance(Assembly.LoadFile(Path.Combine(_folder, "patched", "Unity.Runtime.dll")).GetType("Sample.CountJob", true));
            // Reflection is needed because the patched assembly is loaded at run time and its
            // types are not known to this code.
            var toBurst = (Delegate)countJob.GetType().GetMethod("GetMarshalToBurstMethod_Gen").Invoke(countJob, null);
            var fromBurst = (Delegate)countJob.GetType().GetMethod("GetMarshalFromBurstMethod_Gen").Invoke(countJob, null);
            // 8 bytes each, the unmanaged size: the int Count at offset 0 and the byte for Done at
            // offset 4.
            IntPtr managed = Marshal.AllocHGlobal(8), native = Marshal.AllocHGlobal(8);
            try
            {
                Marshal.WriteInt32(managed, 0, 41);
                Marshal.WriteByte(managed, 4, 1);
                // The delegate takes the destination first, as in ManagedJobMarshalDelegate, so
                // this copies managed into native: 41 and 1 must arrive unchanged.
                toBurst.DynamicInvoke(native, managed);
                Assert.Equal((41, (byte)1), (Marshal.ReadInt32(native, 0), Marshal.ReadByte(native, 4)));

                Marshal.WriteInt32(native, 0, 42);
                Marshal.WriteByte(native, 4, 0);
                // The reverse direction, with the managed block now the destination: 42 and 0 must
                // come back.
                fromBurst.DynamicInvoke(managed, native);
                Assert.Equal((42, (byte)0), (Marshal.ReadInt32(managed, 0), Marshal.ReadByte(managed, 4)));
            }
            finally
            {
                // Freed in finally so that a failed assert does not leave the blocks allocated.
                Marshal.FreeHGlobal(managed);
                Marshal.FreeHGlobal(native);
            }
        }

        [Fact]
        public void BurstcSwitchRunsTheCompileServer()
        {
            // +burstc runs the compile server, given the root assembly as an absolute path, quoted
            // to stay one argument.
            var (exitCode, output) = Bcl($"+burstc \"--root-assembly={Path.Combine(_folder, "Unity.Runtime.dll")}\" --output=out/lib {Cpu}");
            Assert.Equal(0, exitCode);
            Assert.Contains("Starting 1 library requests", output);
            Assert.Contains("Done", output);
            // In this mode the output file name gains the assembly name as a suffix.
            Assert.Equal(2, Read("out/lib_Unity.Runtime.so").Split('\n').Count(l => l.StartsWith("export burst_")));

            // A root assembly that cannot be found makes the server exit with code 1.
            Assert.Equal(1, Bcl($"+burstc --root-assembly=Missing --assembly-folder=. --output=out/lib {Cpu}").exitCode);
        }
    }
}
