using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace XamlcHost
{
    /// <summary>
    /// Runs the WinUI package's XamlCompiler.exe inside this .NET process under Wine, with the
    /// same two arguments (input.json, output.json) that the package's targets pass to it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A resource name the compiler may carry; it is renamed to ErrorResources while patching.
        /// </summary>
        private const string StaleErrorResources = "Microsoft.Windows.UI.Xaml.Build.Tasks.ErrorMessages.resources";
        private const string ErrorResources = "Microsoft.UI.Xaml.Markup.Compiler.ErrorMessages.resources";

        public static int Main(string[] args)
        {
            // Both paths are later passed on unchanged as the compiler's own arguments.
            string inputJson = args[0];
            string outputJson = args[1];
            var input = JsonNode.Parse(File.ReadAllText(inputJson));
            // The first GenXbfPath found in the input is the package tools folder; the compiler
            // lies in its net472 subfolder.
            string toolsFolder = FindGenXbfPath(input) ?? throw new InvalidOperationException("GenXbfPath not found in " + inputJson);
            string compilerFolder = Path.GetFullPath(Path.Combine(toolsFolder, "net472"));
            // Converted before the compiler runs and written back in place, because the compiler
            // reads the file by path.
            ConvertPaths(input, ToWindowsPath);
            File.WriteAllText(inputJson, input.ToJsonString());

            string patchedExe = PatchedCompiler(compilerFolder);
            string patchedFolder = Path.GetDirectoryName(patchedExe);
            // Dependencies of the patched compiler are looked up by simple name as a .dll in the
            // patched folder; returning null leaves normal load failure for anything not found
            // there.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string candidate = Path.Combine(patchedFolder, name.Name + ".dll");
                return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
            };

            Assembly compiler = AssemblyLoadContext.Default.LoadFromAssemblyPath(patchedExe);
            // The entry point gets the same two paths; one that returns void gives null, and so
            // exit code 0.
            object result = compiler.EntryPoint.Invoke(null, new object[] { new[] { inputJson, outputJson } });
            // Runs only after the compiler returns; a missing output.json is skipped.
            FixLogPaths(outputJson);
            return result is int code ? code : 0;
        }

        /// <summary>
        /// Stands in for RuntimeEnvironment.GetRuntimeInterfaceAsObject, which .NET Core does not
        /// support: the compiler only asks it for the metadata dispenser.
        /// </summary>
        public static object GetRuntimeInterfaceAsObject(Guid clsid, Guid riid)
        {
            // Asks the runtime library for the requested metadata interface and throws for any
            // failing HRESULT; the method is public because the patched compiler calls it from
            // another assembly.
            Marshal.ThrowExceptionForHR(MetaDataGetDispenser(ref clsid, ref riid, out IntPtr dispenser));
            return Marshal.GetObjectForIUnknown(dispenser);
        }

        [DllImport("coreclr.dll")]
        private static extern int MetaDataGetDispenser(ref Guid clsid, ref Guid riid, out IntPtr dispenser);

        /// <summary>
        /// Searches depth-first in document order: a key named GenXbfPath with a scalar value wins,
        /// and an object or array under that key is searched like any other.
        /// </summary>
        private static string FindGenXbfPath(JsonNode node)
        {
            switch (node)
            {
                case JsonObject obj:
                    foreach (var pair in obj)
                    {
                        if (pair.Key == "GenXbfPath" && pair.Value is JsonValue value)
                        {
                            return value.GetValue<string>();
                        }
                        string found = FindGenXbfPath(pair.Value);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                    return null;
                case JsonArray array:
                    // The first element that yields a path wins, and FirstOrDefault stops the lazy
                    // Select there.
                    return array.Select(FindGenXbfPath).FirstOrDefault(found => found != null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies the compiler's folder next to this host once per compiler version and patches the
        /// copy of the exe; later runs reuse it.
        /// </summary>
        private static string PatchedCompiler(string compilerFolder)
        {
            string exe = Path.Combine(compilerFolder, "XamlCompiler.exe");
            // The cache key combines file version and size, so a changed compiler with the same
            // version number still gets its own copy.
            string version = FileVersion(exe);
            string patchedFolder = Path.Combine(AppContext.BaseDirectory, "patched", version);
            string patchedExe = Path.Combine(patchedFolder, "XamlCompiler.exe");
            if (File.Exists(patchedExe))
            {
                return patchedExe;
            }

            // Staging in a per-process folder keeps concurrent builds from writing to the same
            // folder; the finished copy is then moved into place whole.
            string staging = patchedFolder + "." + Environment.ProcessId;
            Directory.CreateDirectory(staging);
            foreach (string file in Directory.GetFiles(compilerFolder))
            {
                // Copies everything, including the unpatched exe, which the patched one overwrites
                // below.
                File.Copy(file, Path.Combine(staging, Path.GetFileName(file)), true);
            }

            // References are resolved from the unpatched folder while the exe is read.
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(compilerFolder);
            using (var module = ModuleDefinition.ReadModule(exe, new ReaderParameters { AssemblyResolver = resolver }))
            {
                MethodReference replacement = module.ImportReference(typeof(Program).GetMethod(nameof(GetRuntimeInterfaceAsObject)));
                foreach (MethodDefinition method in module.GetTypes().SelectMany(type => type.Methods).Where(method => method.HasBody))
                {
                    foreach (Instruction instruction in method.Body.Instructions)
                    {
                        if (instruction.Operand is MethodReference called
                            && called.Name == nameof(GetRuntimeInterfaceAsObject)
                            && called.DeclaringType.FullName == "System.Runtime.InteropServices.RuntimeEnvironment")
                        {
                            instruction.OpCode = OpCodes.Call;
                            instruction.Operand = replacement;
                        }
                    }
                }

                // Only the stale name is changed; any other error-message resource keeps its name.
                foreach (Resource resource in module.Resources.Where(resource => resource.Name.EndsWith(".ErrorMessages.resources", StringComparison.Ordinal)))
                {
                    if (resource.Name == StaleErrorResources)
                    {
                        resource.Name = ErrorResources;
                    }
                }

                // Writes into staging, not over the exe being read from the compiler folder.
                module.Write(Path.Combine(staging, "XamlCompiler.exe"));
            }

            try
            {
                // Directory.Move fails if patchedFolder already exists; the filter lets any other
                // IOException propagate.
                Directory.Move(staging, patchedFolder);
            }
            catch (IOException) when (File.Exists(patchedExe))
            {
                // Another build made the same copy first.
                Directory.Delete(staging, true);
            }
            return patchedExe;
        }

        private static string FileVersion(string file)
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);
            // Combines file version and byte length: a file with version V and 2048 bytes gives
            // V-2048.
            return $"{info.FileVersion}-{new FileInfo(file).Length}";
        }

        /// <summary>
        /// The compiler takes the paths it is given apart at backslashes, so the Unix paths that the
        /// build passes in are handed to it in Windows form (Wine maps Z: to the root), and the
        /// files it names in output.json are turned back into Unix paths for the build.
        /// </summary>
        private static void FixLogPaths(string outputJson)
        {
            if (!File.Exists(outputJson))
            {
                return;
            }
            // The whole document is parsed and reserialised, so the compiler's original formatting
            // is not kept.
            var output = JsonNode.Parse(File.ReadAllText(outputJson));
            ConvertPaths(output, ToUnixPath);
            File.WriteAllText(outputJson, output.ToJsonString());
        }

        /// <summary>
        /// Keys whose string values, or string array items, are paths; they are matched
        /// case-sensitively at any depth.
        /// </summary>
        private static readonly string[] PathKeys =
        {
            "ProjectPath", "OutputPath", "FullPath", "ItemSpec", "DependentUpon", "MSBuild_Link", "MSBuild_TargetPath",
            "SavedStateFile", "GenXbfPath", "File", "GeneratedCodeFiles", "GeneratedXamlFiles", "GeneratedXbfFiles",
            "GeneratedXamlPagesFiles", "ClIncludeFiles",
        };

        private static void ConvertPaths(JsonNode node, Func<string, string> convert)
        {
            if (node is JsonArray array)
            {
                foreach (JsonNode item in array)
                {
                    ConvertPaths(item, convert);
                }
                return;
            }
            if (node is not JsonObject obj)
            {
                return;
            }
            // Keys are copied to a list first, because assigning obj[key] would change the object
            // during its own enumeration.
            foreach (string key in obj.Select(pair => pair.Key).ToList())
            {
                JsonNode value = obj[key];
                // A non-string scalar under a path key, such as a number, falls to the else branch
                // and is left alone.
                if (PathKeys.Contains(key) && value is JsonValue text && text.TryGetValue(out string path))
                {
                    obj[key] = convert(path);
                }
                else if (PathKeys.Contains(key) && value is JsonArray paths)
                {
                    for (int i = 0; i < paths.Count; i++)
                    {
                        if (paths[i] is JsonValue item && item.TryGetValue(out string itemPath))
                        {
                            // Only string items are converted; other items in the array stay as
                            // they are.
                            paths[i] = convert(itemPath);
                        }
                    }
                }
                else
                {
                    // Any other value is searched for nested path keys; scalars return at once.
                    ConvertPaths(value, convert);
                }
            }
        }

        private static string ToWindowsPath(string path) =>
            (path.StartsWith('/') ? "Z:" + path : path).Replace('/', '\\');

        private static string ToUnixPath(string path)
        {
            if (path.Length > 2 && char.ToUpperInvariant(path[0]) == 'Z' && path[1] == ':')
            {
                path = path.Substring(2);
            }
            return path.Replace('\\', '/');
        }
    }
}
