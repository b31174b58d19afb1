/*
 * Declares the plug-in's entry class through the assembly attribute and supplies its module
 * metadata. Most lifecycle overrides only forward to the base class. The added work happens in
 * OnAfterEvent: when the NE_LOADED event arrives and either licence flag is set, it loads a ribbon
 * definition and registers it as a menu, registers a corridor-analysis workflow operator provider,
 * and initializes GeoFunction.Manager.
 */
using System;
using Sylarel.Interop;
using Sylarel.Interop.Modules;
using Sylarel.Interop.NcApi;
using NCKoridor.Util;
using NCKoridor.Workflow;
using Sylarel.Workflow;
using System.Reflection;

[assembly: SylarelModule(typeof(Sylarel.Modules.MainModule))]

namespace Sylarel.Modules
{
    public sealed class MainModule : SylarelModule
    {
        /// <summary>
        /// Version is read from the executing assembly, so it follows the built assembly's version
        /// number.
        /// </summary>
        protected override TModuleInfo OnCreate(ModuleInitEventArgs e)
        {
            return new TModuleInfo
            {
                Name = "NcKoridor",
                Description = "Koridor Analizi Modülü",
                Author = Author,
                Version = Assembly.GetExecutingAssembly().GetName().Version,
                Date = new DateTime(2009, 8, 1)
            };
        }

        protected override void OnRegisterEvents(RegisterSylarelEventEventArgs e)
        {
            base.OnRegisterEvents(e);
        }

        protected override void OnRegisterMenuItems(RegisterMenuItemEventArgs e)
        {
            base.OnRegisterMenuItems(e);
        }

        protected override bool OnBeforeEvent(SylarelEventArgs e)
        {
            return base.OnBeforeEvent(e);
        }

        protected override bool OnAfterEvent(SylarelEventArgs e)
        {
            if (e.Event == SylarelEventType.NE_LOADED)
            {
                // The non-short-circuit | evaluates both licence properties, and either one being
                // true enables setup.
                if (CUtils.ExistKoridorLicence | CUtils.ExistNetproLicence)
                {
                    ISylarelRibbonManager sylarelRibbonManager = SylarelApplication.Current.GetInterfaceByName<ISylarelRibbonManager>();
                    // Without a ribbon manager, only the menu registration is skipped; the
                    // operator provider and GeoFunction setup still run.
                    if (sylarelRibbonManager != null)
                    {
                        // The path is built by plain string concatenation, so NcKoridorDirectory
                        // needs its trailing separator.
                        IInterfaceListSafecall list = sylarelRibbonManager.GetRIBAsGUIDetailsList(CUtils.NcKoridorDirectory + "NcKoridor.NCRIB", "NcKoridor", "*", ModuleHInstance, this);
                        sylarelRibbonManager.RegisterMenu(list, this);
                    }
                    SylarelWorkflowFactory._WorkflowManager.RegisterOperatorProvider(new CorridorAnalysisOperatorProvider());

                    GeoFunction.Manager.Init();

                }
            }
            // The base result is returned whatever the event or the licence outcome.
            return base.OnAfterEvent(e);
        }
        
        protected override int OnMenuItemClick(MenuItemClickEventArgs e)
        {
            return base.OnMenuItemClick(e);
        }


        protected override bool OnClose()
        {
            return base.OnClose();
        }


        protected override void OnRegisterCommands(RegisterCommandEventArgs e)
        {

            base.OnRegisterCommands(e);
        }

        protected override bool OnInit(ModuleInitEventArgs e)
        {
            return base.OnInit(e);
        }
    }
}
