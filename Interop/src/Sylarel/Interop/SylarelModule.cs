/*
 * Loads a module assembly by reflection, takes the type named by its assembly-level module
 * attribute, and checks that the type derives from a base class matched by full name. Load creates
 * the instance and reads the base class's init-args object. The Set methods then write that
 * object's properties, and Initialize calls the base class's init method and copies ModuleInfo
 * into host memory, so Load must succeed before either. A static AssemblyResolve handler looks for
 * missing dependencies under the application's startup folder.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

namespace Sylarel.Interop
{
	internal class SylarelModule
	{
		private Type _ModuleType;
		private Type _ModuleBaseType;
		private Type _InitArgsType;
		private object _InitArgs;
		private object _ModuleInstance;

		public bool IsAvailable
		{
			get
			{
				return _ModuleInstance != null;
			}
		}

		/// <summary>
		/// Finds the base class's non-public bool method taking one ISylarel argument by type name,
		/// since that type is not referenced here.
		/// </summary>
		public bool Initialize(object sylarel, IntPtr moduleInfo)
		{
			MethodInfo initHandler = null;

			// The first matching method in reflection order wins, and the parameter type's
			// namespace is ignored.
			foreach (var item in _ModuleBaseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if (item.ReturnType == typeof(bool))
				{
					var parameters = item.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.Name.Equals("ISylarel"))
					{
						initHandler = item;
						break;
					}
				}
			}

			if (initHandler != null)
			{
				// An exception thrown inside the invoked method arrives wrapped in a
				// TargetInvocationException, which Log.Write unwraps.
				if ((bool)initHandler.Invoke(_ModuleInstance, new[] { sylarel }))
				{
					var moduleInfoProperty = _InitArgsType.GetProperty("ModuleInfo");

					// NotifyError throws, so GetValue below is never reached with a null property.
					if (moduleInfoProperty == null)
						Log.NotifyError("Modüle ait bilgi yapısına erişilemedi.");

					var miObject = moduleInfoProperty.GetValue(_InitArgs, null);

					if (miObject != null)
					{
						// Passing true frees the previous contents at moduleInfo before the object
						// is copied into the host's block.
						Marshal.StructureToPtr(miObject, moduleInfo, true);
						return true;
					}
					else
					{
						Log.NotifyError("Modül bilgileri alınamadı.");
					}
				}
				else
				{
					Log.NotifyError("Yükleme işlemi modül tarafından durduruldu.");
				}
			}
			else
			{
				Log.NotifyError("Modüle ait başlatıcı bulunamadı.");
			}
			return false;
		}

		public void SetUserName(string value)
		{
			SetInitArgs("UserName", value);
		}

		public void SetVersion(string value)
		{
			SetInitArgs("Version", value);
		}

		public void SetLanguage(string value)
		{
			SetInitArgs("Language", value);
		}

		public void SetDllPath(string value)
		{
			SetInitArgs("DllPath", value);
		}

		public void SetAppHandle(IntPtr value)
		{
			SetInitArgs("AppHandle", value);
		}

		private void SetInitArgs(string key, object value)
		{
			// The property is looked up by name on the runtime type, so the value must match its
			// type, for example IntPtr for AppHandle.
			var p = _InitArgsType.GetProperty(key);
			if (p != null)
			{
				p.SetValue(_InitArgs, value, null);
			}
			else
			{
				Log.NotifyError("'" + key + "' başlangıç parametresi atanamadı.");
			}
		}

		private SylarelModule()
		{
		}

		static SylarelModule()
		{
			// This is registered before Load first runs, so dependencies of the module assembly
			// are resolved through the handler.
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
		{
			var domain = sender as AppDomain;

			if (domain != null)
			{
				try
				{
					var assembly = domain.GetAssemblies().FirstOrDefault(a => a.FullName.Equals(e.Name));
					if (assembly == null)
					{
						if ((e.Name ?? "").Contains(", "))
						{
							var fileName = e.Name.Substring(0, e.Name.IndexOf(',')) + ".dll";
							// Resource and XML-serializer assemblies are not searched for, and
							// null is returned for them.
							if (
								!fileName.EndsWith("resources.dll", StringComparison.InvariantCultureIgnoreCase) &&
								!fileName.EndsWith("xmlserializers.dll", StringComparison.InvariantCultureIgnoreCase))
							{
								// Searches all subfolders and takes the first match; a missing
								// folder throws and is logged below.
								var path = Directory.GetFiles(
									Path.Combine(Application.StartupPath, @"TOOLS\UTILS\NETTOOLS"),
									fileName, SearchOption.AllDirectories).FirstOrDefault();
								if ((assembly = LoadAssembly(path)) != null)
									Log.WriteEntry("The dependency '" + fileName + "' has been loaded by modul loader.", System.Diagnostics.EventLogEntryType.Information);
								else
									Log.WriteEntry("The dependency '" + fileName + "' cannot be found.", System.Diagnostics.EventLogEntryType.Warning);
							}
						}
					}
					// Returns the assembly already in the domain, or the one just loaded here.
					return assembly;
				}
				catch (Exception x)
				{
					Log.Write(x);
				}
			}
			return null;
		}

		protected static Assembly LoadAssembly(string assemblyFile)
		{
			// Returns null for an empty path or a missing file; otherwise it loads into the
			// current domain by the name read from the file.
			if (!string.IsNullOrEmpty(assemblyFile) && File.Exists(assemblyFile))
				return AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(assemblyFile));
			return null;
		}

		public static SylarelModule Load(string fileName)
		{
			// Never throws: errors are logged, and the returned object reports IsAvailable as
			// false when no instance was created.
			var m = new SylarelModule();
			try
			{
				m.LoadInternal(fileName);
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
			return m;
		}

		private void LoadInternal(string fileName)
		{
			if (File.Exists(fileName))
			{
				FindModule(fileName);
			}
			else
			{
				Log.NotifyError("Modül bulunamadı.");
			}
		}

		private void FindModule(string assemblyFile)
		{
			var assembly = LoadAssembly(assemblyFile);
			if (assembly != null)
			{
				foreach (Attribute a in assembly.GetCustomAttributes(false))
				{
					var type = a.GetType();
					// Matched by full name because the attribute type is not referenced here; the
					// first match ends the loop.
					if (string.Equals(type.FullName, "Sylarel.Interop.Modules.SylarelModuleAttribute"))
					{
						_ModuleType = type.GetProperty("ModuleType").GetValue(a, null) as Type;
						if (_ModuleType == null)
							Log.NotifyError("Modül tür bilgisi alınamadı.");

						if (!ModuleIsValid(_ModuleType, out _ModuleBaseType))
							Log.NotifyError("Modül geçerli değil.");

						_ModuleInstance = Activator.CreateInstance(_ModuleType);
						if (_ModuleInstance == null)
							Log.NotifyError("Modül için başvuru nesnesi yaratılamadı.");

						// The field is found by its type's simple name among the base class's
						// non-public instance fields.
						FieldInfo fi = FindField(_ModuleBaseType, "ModuleInitEventArgs", BindingFlags.Instance | BindingFlags.NonPublic);
						if (fi == null)
							Log.NotifyError("Modüle ait temel başlangıç nesnesi bulunamadı.");

						_InitArgs = fi.GetValue(_ModuleInstance);
						if (_InitArgs == null)
							Log.NotifyError("Modüle ait temel başlangıç nesnesi alınamadı.");

						_InitArgsType = _InitArgs.GetType();

						break;
					}
				}
			}
		}

		private FieldInfo FindField(Type type, string fieldTypeName, BindingFlags bindingAttr)
		{
			foreach (FieldInfo info in type.GetFields(bindingAttr))
			{
				if (info.FieldType.Name.Equals(fieldTypeName))
				{
					return info;
				}
			}
			return null;
		}

		private bool ModuleIsValid(Type moduleType, out Type baseType)
		{
			// Only ancestors are compared: for C derived from B derived from the module base, B
			// fails and the next step matches; reaching object gives false with baseType null.
			while ((baseType = moduleType.BaseType) != null)
			{
				if (string.Equals(baseType.FullName, "Sylarel.Interop.Modules.SylarelModule"))
				{
					return true;
				}
				moduleType = baseType;
			}
			return false;
		}
	}
}
