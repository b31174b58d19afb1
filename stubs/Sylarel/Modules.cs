// Stand-in for the Sylarel host SDK: the module base the host loads plug-ins through
// (Sylarel.Interop.Modules), written from how NcKoridor and its loader call it. The loader finds
// the base's non-public init handler and init args by their types; the handler starts the
// application, asks the module for its info and registers it with the host for events.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Sylarel.Interop.NcApi;

namespace Sylarel.Interop.Modules
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class SylarelModuleAttribute : Attribute
    {
        public SylarelModuleAttribute(Type moduleType)
        {
            ModuleType = moduleType;
        }

        public Type ModuleType { get; }
    }

    /// <summary>The module info block the host reads back after init.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class TModuleInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Description;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Author;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        private string version = "0.0";

        private double date;

        public Version Version
        {
            get { return new Version(version); }
            set { version = value.ToString(); }
        }

        public DateTime Date
        {
            get { return DateTime.FromOADate(date); }
            set { date = value.ToOADate(); }
        }
    }

    public class ModuleInitEventArgs : EventArgs
    {
        public string UserName { get; set; }
        public string Version { get; set; }
        public string Language { get; set; }
        public string DllPath { get; set; }
        public IntPtr AppHandle { get; set; }
        public TModuleInfo ModuleInfo { get; set; }
    }

    public enum SylarelEventType
    {
        NE_LOADED,
        NE_CLOSING
    }

    public class SylarelEventArgs : EventArgs
    {
        public SylarelEventArgs(SylarelEventType e)
        {
            Event = e;
        }

        public SylarelEventType Event { get; }
    }

    public class RegisterSylarelEventEventArgs : EventArgs
    {
    }

    public class RegisterMenuItemEventArgs : EventArgs
    {
    }

    public class RegisterCommandEventArgs : EventArgs
    {
    }

    public class MenuItemClickEventArgs : EventArgs
    {
    }

    /// <summary>What the host calls on a registered module.</summary>
    public interface ISylarelModuleEvents
    {
        bool AfterEvent(SylarelEventArgs e);
    }

    public abstract class SylarelModule : ISylarelModuleEvents
    {
        private readonly ModuleInitEventArgs initArgs = new ModuleInitEventArgs();

        protected string Author => GetType().Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

        protected IntPtr ModuleHInstance => Marshal.GetHINSTANCE(GetType().Module);

        /// <summary>The init handler the loader calls with the host's application object.</summary>
        private bool Initialize(ISylarel sylarel)
        {
            SylarelApplication.Start(sylarel);
            if (!OnInit(initArgs))
                return false;
            initArgs.ModuleInfo = OnCreate(initArgs);
            OnRegisterEvents(new RegisterSylarelEventEventArgs());
            OnRegisterMenuItems(new RegisterMenuItemEventArgs());
            OnRegisterCommands(new RegisterCommandEventArgs());
            sylarel.RegisterModule(this);
            return true;
        }

        protected abstract TModuleInfo OnCreate(ModuleInitEventArgs e);

        protected virtual bool OnInit(ModuleInitEventArgs e) => true;

        protected virtual void OnRegisterEvents(RegisterSylarelEventEventArgs e)
        {
        }

        protected virtual void OnRegisterMenuItems(RegisterMenuItemEventArgs e)
        {
        }

        protected virtual void OnRegisterCommands(RegisterCommandEventArgs e)
        {
        }

        protected virtual bool OnBeforeEvent(SylarelEventArgs e) => true;

        protected virtual bool OnAfterEvent(SylarelEventArgs e) => true;

        protected virtual int OnMenuItemClick(MenuItemClickEventArgs e) => 0;

        protected virtual bool OnClose() => true;

        bool ISylarelModuleEvents.AfterEvent(SylarelEventArgs e) => OnAfterEvent(e);
    }
}
