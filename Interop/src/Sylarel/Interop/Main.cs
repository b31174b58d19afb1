using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Sylarel.Interop
{
	public static class Main
	{
		/// <summary>
		/// Signature must match what the host calls after load; strings arrive as ANSI pointers.
		/// </summary>
		private delegate bool ModuleInitializeHandler(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo, IntPtr dllPath, IntPtr appHandle);

		private delegate bool ModuleCloseHandler(IntPtr p1, IntPtr p2, IntPtr p3);

		private static IntPtr SylarelPtr;

		private static SylarelModule Module;

		/// <summary>
		/// Holds the init callback handed to the host, so it is not collected while the host may
		/// still call it.
		/// </summary>
		private static ModuleInitializeHandler InitHandler;

		public static string ModuleName;

		/// <summary>
		/// Export the host calls first. Fills init with the callback and leaves close empty;
		/// returns false on any failure, after logging it.
		/// </summary>
		[DllExport]
		public static bool EXTPROCS34(ref IntPtr init, ref IntPtr close, IntPtr sylarelPtr)
		{
			try
			{
				SylarelPtr = sylarelPtr;
				var path = typeof(Main).Assembly.Location;
				ModuleName = Path.GetFileNameWithoutExtension(path);
				Log.WriteEntry(ModuleName + " yükleniyor...", System.Diagnostics.EventLogEntryType.Information);

				// The companion for Foo.dll is Foo.NETMODUL.DLL beside it.
				Module = SylarelModule.Load(Path.ChangeExtension(path, ".NETMODUL.DLL"));

				Log.WriteEntry(ModuleName + " yüklendi.", System.Diagnostics.EventLogEntryType.Information);

				if (Module.IsAvailable)
				{
					// The delegate stays referenced in a static field for as long as the host may
					// call it; otherwise it could be collected.
					InitHandler = new ModuleInitializeHandler(OnInit);
					init = Marshal.GetFunctionPointerForDelegate(InitHandler);
					close = IntPtr.Zero;
					Log.WriteEntry(ModuleName + " yüklenme başarılı.", System.Diagnostics.EventLogEntryType.Information);
					return true;
				}
				else
				{
					Log.NotifyError("Geçersiz modül '" + path + "'");
				}
			}
			catch(Exception e)
			{
				Log.Write(e);
			}
			return false;
		}

		/// <summary>
		/// Values are set before Initialize so the module reads them from its init args during its
		/// own start-up.
		/// </summary>
		private static bool OnInit(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo, IntPtr dllPath, IntPtr appHandle)
		{
			try
			{
				Module.SetUserName(Marshal.PtrToStringAnsi(userName));
				Module.SetVersion(Marshal.PtrToStringAnsi(version));
				Module.SetLanguage(Marshal.PtrToStringAnsi(language));
				Module.SetDllPath(Marshal.PtrToStringAnsi(dllPath));
				Module.SetAppHandle(appHandle);
				// SylarelPtr is the host's COM object, wrapped here as a runtime-callable object.
				return Module.Initialize(Marshal.GetObjectForIUnknown(SylarelPtr), moduleInfo);
			}
			catch(Exception e)
			{
				Log.Write(e);
			}
			return false;
		}
	}
}
