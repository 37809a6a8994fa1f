using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ElmeZa.Contracts;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// Discovers and instantiates external plugin assemblies at runtime.
    ///
    /// Plugin DLLs are loaded from the app's <see cref="AppContext.BaseDirectory"/>.
    /// Only files named *.GuidPlugin.dll directly in that directory are considered.
    /// </summary>
    public static class PluginLoader
    {
        private static IGuidProvider _cached;

        /// <summary>
        /// Scans BaseDirectory for an assembly
        /// containing a concrete type that implements <see cref="IGuidProvider"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">No plugin found.</exception>
        public static IGuidProvider LoadGuidProvider()
        {
            // Only a successful load is cached; after a failure every call rescans the directory
            // and may pick up a plugin added since.
            if (_cached != null) return _cached;

            var baseDir = AppContext.BaseDirectory;
            var contract = typeof(IGuidProvider);

            foreach (var dllPath in Directory.EnumerateFiles(
                         baseDir, "*.GuidPlugin.dll", SearchOption.TopDirectoryOnly))
            {
                Assembly asm;
                // A file that cannot be loaded as an assembly is skipped so one bad DLL does not
                // stop the scan of the others.
                try { asm = Assembly.LoadFrom(dllPath); }
                catch (Exception) { continue; }

                Type concreteType = null;
                try
                {
                    // The type must be concrete and have a public parameterless constructor,
                    // because Activator.CreateInstance below creates it with no arguments.
                    concreteType = asm.GetTypes()
                        .FirstOrDefault(t =>
                            !t.IsAbstract &&
                            contract.IsAssignableFrom(t) &&
                            t.GetConstructor(Type.EmptyTypes) != null);
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Types in this assembly could not be loaded — likely a
                    // dependency problem. The assembly is skipped.
                    var detail = string.Join("; ", ex.LoaderExceptions.Select(e => e.Message));
                    // The collected loader messages are not used; the assembly is skipped like an
                    // unloadable file.
                    continue;
                }

                if (concreteType != null)
                {
                    // The first matching type in the first matching file wins; enumeration order
                    // of files is not guaranteed, so two plugins in one directory make the choice
                    // unpredictable.
                    _cached = (IGuidProvider)Activator.CreateInstance(concreteType);
                    return _cached;
                }
            }

            // Reached when the directory has no matching file or none of them yields a usable
            // type.
            throw new InvalidOperationException(
                $"No IGuidProvider plugin found in {baseDir}.");
        }

        /// <summary>Clears the cached provider — used only by tests.</summary>
        public static void ResetCacheForTests() => _cached = null;
    }
}
