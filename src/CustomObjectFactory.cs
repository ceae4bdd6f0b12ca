/*
 * Creates an object of a named class from an assembly file, loading each assembly file name at
 * most once and caching the result. The given path is tried first, then the same file name under
 * the home directory. One lock serializes all calls. A failed load is cached as null, so later
 * calls for that file throw without trying to load it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

partial class CustomObjectFactory
{
    private static object syncObject_ = new object();
    /// <summary>
    /// Keyed by lower-cased file name only, so "a/Lib.dll" and "b/lib.dll" share one entry.
    /// </summary>
    private static Dictionary<string, Assembly> loaded_ = new Dictionary<string, Assembly>();

    public static object Create(string home, string library, string className)
    {
        Assembly foundInLibrary = null;

        Monitor.Enter(syncObject_);

        try {
            string assemblyName = Path.GetFileName(library).ToLowerInvariant();
            if (loaded_.TryGetValue(assemblyName, out foundInLibrary) == false) {
                try {
                    foundInLibrary = Assembly.LoadFrom(library);
                    if (foundInLibrary != null) {
                        Log(string.Format("Successfully loaded custom object assembly: {0}", foundInLibrary.Location));
                    }
                } catch (Exception) {
                    Log(string.Format("Failed to load custom object assembly using path: {0}", library));
                }
                // Reached when LoadFrom threw, so the file name alone is tried under home.
                if (foundInLibrary == null) {
                    string assemblyFileName = Path.GetFileName(library);
                    string targetFile = Path.Combine(home, assemblyFileName);
                    try {
                        foundInLibrary = Assembly.LoadFile(targetFile);
                        if (foundInLibrary != null) {
                            Log(string.Format("Successfully loaded custom object assembly: {0}", foundInLibrary.Location));
                        }
                    } catch (Exception) {
                        Log(string.Format("Failed to load custom object assembly using absolute path: {0}", targetFile));
                    }
                }
                loaded_[assemblyName] = foundInLibrary;
            }
            if (foundInLibrary == null) {
                throw new ArgumentException(string.Format("Cannot find custom object assembly: {0}", library));
            }
            // Matches the full type name ignoring case and uses its public parameterless
            // constructor; a name not found yields null.
            object result = foundInLibrary.CreateInstance(className, true);
            if (result == null) {
                throw new ArgumentException(string.Format("Unknown custom object: {0}", className));
            }
            return result;
        } finally {
            // Releases the lock on both return and throw, so a failed call cannot block later
            // ones.
            Monitor.Exit(syncObject_);
        }
    }

    private static void Log(string message)
    {
        Console.Error.WriteLine(message);
    }
}
