/*
 * Loads the module the way the host does: the exported EXTPROCS34 entry is called with the host's
 * COM interface and hands back an init function pointer, which is then invoked with unmanaged
 * strings and a module info block that it fills. The tests check the returned info, that a
 * dependency in the host's tools folder can be loaded, that the entry fails when the module file
 * is moved away, and which host events the module answers after loading. Files and folders that a
 * test moves or creates are put back in finally blocks.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sylarel.GeoFunction;
using Sylarel.Interop.Modules;
using Sylarel.Workflow;
using Xunit;

namespace NcKoridor.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// Every argument is a raw pointer, so the test can pass unmanaged memory it allocated
        /// itself.
        /// </summary>
        private delegate bool ModuleInitializeHandler(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo, IntPtr dllPath, IntPtr appHandle);

        private static bool Extprocs(out IntPtr init)
        {
            init = IntPtr.Zero;
            IntPtr close = IntPtr.Zero;
            // Returns whether the entry succeeded; when it fails, init stays zero, as
            // WithoutItsModuleFile checks.
            return Sylarel.Interop.Main.EXTPROCS34(ref init, ref close, Marshal.GetIUnknownForObject(Host.Sylarel));
        }

        /// <summary>Loads the module as the host does and reads back the module info block.</summary>
        private static TModuleInfo Load()
        {
            Assert.True(Extprocs(out var init));
            var block = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TModuleInfo)));
            // The block starts as a default TModuleInfo, so the init function writes into a known
            // state.
            Marshal.StructureToPtr(new TModuleInfo(), block, false);
            // One ANSI string serves as user name, version, language and DLL path, and the
            // application handle is zero.
            var user = Marshal.StringToHGlobalAnsi("test");
            var handler = Marshal.GetDelegateForFunctionPointer(init, typeof(ModuleInitializeHandler));
            Assert.True((bool)handler.DynamicInvoke(user, user, user, block, user, IntPtr.Zero));
            // The struct is copied out of the block here, which is why the block can be freed
            // right after.
            var info = (TModuleInfo)Marshal.PtrToStructure(block, typeof(TModuleInfo));
            Marshal.FreeHGlobal(block);
            Marshal.FreeHGlobal(user);
            return info;
        }

        [Fact]
        public void LoaderInitialisesTheModuleAndFillsTheHostsBlock()
        {
            var info = Load();
            Assert.Equal("NcKoridor", info.Name);
            Assert.Equal("Koridor Analizi Modülü", info.Description);
            // The reported version is the module assembly's own version.
            Assert.Equal(typeof(NCKoridor.Util.CUtils).Assembly.GetName().Version, info.Version);
            Assert.Equal(new DateTime(2009, 8, 1), info.Date);
            // The entry carries DllExportAttribute, so the host can find it as an unmanaged
            // export.
            Assert.NotNull(typeof(Sylarel.Interop.Main).GetMethod("EXTPROCS34").GetCustomAttribute<DllExportAttribute>());
        }

        private static void SaveDependency()
        {
            // SaveDependency runs in another domain through DoCallBack, so the folder arrives as
            // domain data rather than as a captured variable.
            var folder = Path.Combine((string)AppDomain.CurrentDomain.GetData("folder"), "TOOLS", "UTILS", "NETTOOLS");
            Directory.CreateDirectory(folder);
            // Save access lets the built assembly be written to TOOLS/UTILS/NETTOOLS as a real DLL
            // holding one public type, Tool.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("NcKoridorDependency"), AssemblyBuilderAccess.Save, folder);
            assembly.DefineDynamicModule("NcKoridorDependency", "NcKoridorDependency.dll").DefineType("Tool", TypeAttributes.Public).CreateType();
            assembly.Save("NcKoridorDependency.dll");
        }

        [Fact]
        public void ADependencyMissingBesideTheHostIsLoadedFromItsToolsFolder()
        {
            // The loader entry is called before the build, so whatever it sets up is in place when
            // the assembly is requested.
            Extprocs(out _);
            // Built in another domain, so this one meets the dependency first when it asks for it.
            var builder = AppDomain.CreateDomain("builder", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(LoaderTests).Assembly.Location) });
            builder.SetData("folder", Application.StartupPath);
            builder.DoCallBack(SaveDependency);
            // Unloading the builder domain leaves only the file on disk.
            AppDomain.Unload(builder);
            try
            {
                // The assembly is not beside the host, so a load by full name that succeeds comes
                // from the tools folder.
                Assert.NotNull(Assembly.Load("NcKoridorDependency, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null").GetType("Tool"));
            }
            finally
            {
                // The whole TOOLS tree is removed so that later runs start without it.
                Directory.Delete(Path.Combine(Application.StartupPath, "TOOLS"), true);
            }
        }

        [Fact]
        public void WithoutItsModuleFileTheLoaderFails()
        {
            var module = Path.Combine(Path.GetDirectoryName(typeof(Sylarel.Interop.Main).Assembly.Location), "NcKoridor.NETMODUL.DLL");
            // The module file is renamed rather than deleted, so finally can restore it for later
            // tests.
            File.Move(module, module + ".away");
            try
            {
                Assert.False(Extprocs(out var init));
                Assert.Equal(IntPtr.Zero, init);
            }
            finally
            {
                File.Move(module + ".away", module);
            }
        }

        [Fact]
        public void RefusedLicenceRegistersNothingOnLoadAndOtherEventsPassToTheBase()
        {
            // Clearing the modules lets the count after Load show exactly what this load
            // registered.
            Host.Sylarel.Modules.Clear();
            Load();
            Assert.Single(Host.Sylarel.Modules);
            Assert.True(Host.Sylarel.RaiseAfterEvent(SylarelEventType.NE_LOADED));
            // The loaded event is answered true, yet no operator provider is registered and the
            // manager stays uninitialised.
            Assert.Empty(SylarelWorkflowFactory._WorkflowManager.OperatorProviders);
            Assert.False(Manager.Initialized);
            // Closing is passed on and also answers true.
            Assert.True(Host.Sylarel.RaiseAfterEvent(SylarelEventType.NE_CLOSING));
        }
    }
}
