using System;
using System.IO;
using System.Runtime.InteropServices;

// Does the engine's part: hands Module1 zero-terminated ANSI strings and an error buffer, as the
// native host does, and prints the object it gets back or the reason for failure.
unsafe
{
    if (args.Length != 4)
    {
        Console.Error.WriteLine("Usage: KIND HOME LIBRARY CLASS, KIND one of dataset, operator, symbol, visualizer");
        return 2;
    }

    const int errMax = 1024;
    sbyte* errBuff = stackalloc sbyte[errMax + 1];
    // The engine passes its home folder as a full path.
    sbyte* home = Ansi(Path.GetFullPath(args[1])), library = Ansi(args[2]), name = Ansi(args[3]);
    void* result;
    switch (args[0])
    {
        case "dataset": result = Module1.createManagedCustomDataSet(home, library, Ansi(Path.GetFullPath(args[2])), name, errBuff, errMax); break;
        case "operator": result = Module1.createManagedCustomOperator(home, library, name, errBuff, errMax); break;
        case "symbol": result = Module1.createManagedCustomSymbol(home, library, name, errBuff, errMax); break;
        case "visualizer": result = Module1.createManagedCustomVisualizer(home, library, name, errBuff, errMax); break;
        default: Console.Error.WriteLine("Unknown KIND: " + args[0]); return 2;
    }

    if (result == null)
    {
        Console.WriteLine("Error: " + Marshal.PtrToStringAnsi((IntPtr)errBuff));
        return 1;
    }

    Console.WriteLine("Created " + GCHandle.FromIntPtr((IntPtr)result).Target.GetType().FullName);
    return 0;
}

static unsafe sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);
