// Stands in for the host engine's own assembly, which can't be had here: the interfaces that
// custom objects implement, and the converter that hands a created object to native code.
using System;
using System.Runtime.InteropServices;

namespace Carmenta.Engine
{
    public interface ICustomDataSet { }
    public interface ICustomOperator { }
    public interface ICustomSymbol { }
    public interface ICustomVisualizer { }
    public interface ICustomNativeVisualizer { }
}

namespace Carmenta.Internal.Engine
{
    public static class CustomObjectConverter
    {
        // The handle keeps the object alive until native code frees it.
        public static IntPtr ToEngine(object customObject)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(customObject));
        }
    }
}
