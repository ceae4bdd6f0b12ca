/*
 * Tests the entry points that build custom objects from an assembly path and a class name. It
 * passes zero-terminated ANSI strings and an error buffer, as a native host would, then unwraps
 * the returned GCHandle to check the created object's type. A second class calls the factory
 * directly to check how it finds classes and falls back to the home folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Carmenta.Engine;
using Xunit;

public class SampleDataSet : ICustomDataSet { }
public class SampleOperator : ICustomOperator { }
public class SampleSymbol : ICustomSymbol { }
public class SampleNativeVisualizer : ICustomNativeVisualizer { }

public unsafe class Module1Tests
{
    const int ErrMax = 256;
    /// <summary>
    /// Home is the test output folder and Library is the test assembly itself, which holds the
    /// sample classes above.
    /// </summary>
    static readonly sbyte* Home = Ansi(AppContext.BaseDirectory), Library = Ansi(typeof(SampleOperator).Assembly.Location);

    static sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);
    static object Target(void* handle) => GCHandle.FromIntPtr((IntPtr)handle).Target;

    [Fact]
    public void CreatesDataSetFromAbsolutePath()
    {
        sbyte* err = stackalloc sbyte[ErrMax + 1];
        // The library argument is not a usable path here, yet the object is still created, so it
        // must be found through the absolute path passed after it.
        Assert.IsType<SampleDataSet>(Target(Module1.createManagedCustomDataSet(Home, Ansi("not a path"), Library, Ansi("SampleDataSet"), err, ErrMax)));
    }

    [Fact]
    public void CreatesOperator()
    {
        sbyte* err = stackalloc sbyte[ErrMax + 1];
        Assert.IsType<SampleOperator>(Target(Module1.createManagedCustomOperator(Home, Library, Ansi("SampleOperator"), err, ErrMax)));
    }

    [Fact]
    public void CreatesSymbol()
    {
        sbyte* err = stackalloc sbyte[ErrMax + 1];
        Assert.IsType<SampleSymbol>(Target(Module1.createManagedCustomSymbol(Home, Library, Ansi("SampleSymbol"), err, ErrMax)));
    }

    [Fact]
    public void CreatesNativeVisualizer()
    {
        sbyte* err = stackalloc sbyte[ErrMax + 1];
        // A class implementing ICustomNativeVisualizer is accepted by the visualizer entry point.
        Assert.IsType<SampleNativeVisualizer>(Target(Module1.createManagedCustomVisualizer(Home, Library, Ansi("SampleNativeVisualizer"), err, ErrMax)));
    }

    [Fact]
    public void WrongKindReturnsNullWithReason()
    {
        sbyte* err = stackalloc sbyte[ErrMax + 1];
        // A valid class of the wrong kind gives null, with the reason written into err.
        Assert.True(Module1.createManagedCustomSymbol(Home, Library, Ansi("SampleOperator"), err, ErrMax) == null);
        Assert.Equal("Custom object is not of the correct type.", Marshal.PtrToStringAnsi((IntPtr)err));
    }

    [Fact]
    public void ErrorMessageIsCutAtErrMax()
    {
        sbyte* err = stackalloc sbyte[9];
        // Filling with 1s means a zero at index 8 can only come from copyErrorMessage.
        new Span<sbyte>(err, 9).Fill(1);
        // A ten-character message with errMax 8 keeps "01234567" and puts the terminator at
        // err[8], so buffers need ErrMax + 1 bytes.
        Module1.copyErrorMessage(new Exception("0123456789"), err, 8);
        Assert.Equal("01234567", new string(err, 0, 8));
        Assert.Equal(0, err[8]);
    }
}

public class CustomObjectFactoryTests
{
    static readonly string Library = typeof(SampleOperator).Assembly.Location;

    [Fact]
    public void FindsClassInAnyCaseAndRejectsUnknown()
    {
        // "sampleOPERATOR" still resolves to SampleOperator, so class lookup ignores case.
        Assert.IsType<SampleOperator>(CustomObjectFactory.Create(AppContext.BaseDirectory, Library, "sampleOPERATOR"));
        var error = Assert.Throws<ArgumentException>(() => CustomObjectFactory.Create(AppContext.BaseDirectory, Library, "NoSuchClass"));
        Assert.Equal("Unknown custom object: NoSuchClass", error.Message);
    }

    [Fact]
    public void FallsBackToHomeThenFails()
    {
        // The library path names a missing folder, so only Fallback.dll in home can satisfy the
        // first call; Missing.dll exists in neither place.
        string home = Directory.CreateTempSubdirectory().FullName, copy = Path.Combine(home, "Fallback.dll");
        File.Copy(Library, copy);
        Assert.Equal(copy, CustomObjectFactory.Create(home, "/no/such/folder/Fallback.dll", "SampleOperator").GetType().Assembly.Location);
        var error = Assert.Throws<ArgumentException>(() => CustomObjectFactory.Create(home, "/no/such/folder/Missing.dll", "SampleOperator"));
        Assert.Equal("Cannot find custom object assembly: /no/such/folder/Missing.dll", error.Message);
    }
}
