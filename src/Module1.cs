/*
 * Bridges native engine calls to managed custom objects. Each create method reads the engine's
 * ANSI strings through createCustomObject, checks the object against the interface it expects, and
 * returns the pointer from CustomObjectConverter.ToEngine. Any exception, including a wrong type,
 * is written into the caller's buffer as a zero-terminated message by copyErrorMessage, and the
 * method then returns null.
 */
using System;
using System.Runtime.InteropServices;
using Carmenta.Internal.Engine;
using Carmenta.Engine;

internal partial class Module1
{
	 /// <summary>
	 /// Copies the exception message into errBuff, stopping at the message's first zero byte or
	 /// after errMax bytes, whichever comes first.
	 /// </summary>
	 internal static unsafe void copyErrorMessage(Exception exc, sbyte* errBuff, int errMax)
	 {
		  // The ANSI copy lives in unmanaged memory, so it has to be released with FreeHGlobal
		  // once the bytes are copied.
		  IntPtr message = Marshal.StringToHGlobalAnsi(exc.Message);
		  sbyte* source = (sbyte*)message.ToPointer();
		  int length = 0;
		  while (length < errMax && source[length] != 0)
		  {
				errBuff[length] = source[length];
				length++;
		  }

		  // The terminator is written at index length, which reaches errMax for a long message, so
		  // errBuff must hold errMax + 1 bytes; with errMax 4 and "Bad input", "Bad " is copied
		  // and errBuff[4] becomes zero.
		  errBuff[length] = 0;
		  Marshal.FreeHGlobal(message);
	 }

	 /// <summary>
	 /// Reads the engine's zero-terminated ANSI strings and creates the named class from the library.
	 /// </summary>
	 private static unsafe object createCustomObject(sbyte* home, sbyte* library, sbyte* name)
	 {
		  return CustomObjectFactory.Create(Marshal.PtrToStringAnsi((IntPtr)home), Marshal.PtrToStringAnsi((IntPtr)library), Marshal.PtrToStringAnsi((IntPtr)name));
	 }

	 internal static unsafe void* createManagedCustomDataSet(sbyte* home, sbyte* library, sbyte* libraryAbsolutePath, sbyte* name, sbyte* errBuff, int errMax)
	 {
		  // Stays null when creation or the type check throws, which is how the engine sees a
		  // failure.
		  void* result = null;
		  try
		  {
				ICustomDataSet dataSet = createCustomObject(home, libraryAbsolutePath, name) as ICustomDataSet;
				if (dataSet == null)
				{
					 throw new ArgumentException("Custom object is not of the correct type.");
				}

				result = CustomObjectConverter.ToEngine(dataSet).ToPointer();
		  }
		  catch (Exception ex)
		  {
				copyErrorMessage(ex, errBuff, errMax);
		  }

		  return result;
	 }

	 internal static unsafe void* createManagedCustomOperator(sbyte* home, sbyte* library, sbyte* name, sbyte* errBuff, int errMax)
	 {
		  void* result = null;
		  try
		  {
				ICustomOperator customOperator = createCustomObject(home, library, name) as ICustomOperator;
				if (customOperator == null)
				{
					 throw new ArgumentException("Custom object is not of the correct type.");
				}

				result = CustomObjectConverter.ToEngine(customOperator).ToPointer();
		  }
		  catch (Exception ex)
		  {
				copyErrorMessage(ex, errBuff, errMax);
		  }

		  return result;
	 }

	 internal static unsafe void* createManagedCustomSymbol(sbyte* home, sbyte* library, sbyte* name, sbyte* errBuff, int errMax)
	 {
		  void* result = null;
		  try
		  {
				ICustomSymbol symbol = createCustomObject(home, library, name) as ICustomSymbol;
				if (symbol == null)
				{
					 throw new ArgumentException("Custom object is not of the correct type.");
				}

				result = CustomObjectConverter.ToEngine(symbol).ToPointer();
		  }
		  catch (Exception ex)
		  {
				copyErrorMessage(ex, errBuff, errMax);
		  }

		  return result;
	 }

	 internal static unsafe void* createManagedCustomVisualizer(sbyte* home, sbyte* library, sbyte* name, sbyte* errBuff, int errMax)
	 {
		  try
		  {
				object customObject = createCustomObject(home, library, name);

				// ICustomVisualizer is tried first, so an object implementing both interfaces is
				// converted as a managed visualizer.
				ICustomVisualizer visualizer = customObject as ICustomVisualizer;
				if (visualizer != null)
				{
					 return CustomObjectConverter.ToEngine(visualizer).ToPointer();
				}

				ICustomNativeVisualizer nativeVisualizer = customObject as ICustomNativeVisualizer;
				if (nativeVisualizer != null)
				{
					 return CustomObjectConverter.ToEngine(nativeVisualizer).ToPointer();
				}

				throw new ArgumentException("Custom object is not of the correct type.");
		  }
		  catch (Exception ex)
		  {
				copyErrorMessage(ex, errBuff, errMax);
		  }

		  // Reached only after an exception, because every successful path returns inside the try.
		  return null;
	 }
}
