// Stand-in for the Sylarel host program: loads NcKoridor through its loader as the host does, then,
// behind the licence gate, links and runs its workflow operators on files as the workflow editor
// would. Usage: SylarelHost load|run|cost|criteria [options], see the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NCKoridor.Workflow;
using Sylarel.Data;
using Sylarel.GeoFunction;
using Sylarel.Interop.Modules;
using Sylarel.Interop.NcApi;
using Sylarel.Workflow;
using Sylarel.Workflow.Variables;

namespace SylarelHost
{
    internal static class Program
    {
        private delegate bool ModuleInitializeHandler(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo, IntPtr dllPath, IntPtr appHandle);

        private static readonly HostSylarel Host = new HostSylarel();
        private static readonly WorkflowManager Workflow = SylarelWorkflowFactory._WorkflowManager;
        private static Dictionary<string, string> options;

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0 || !new[] { "load", "run", "cost", "criteria" }.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: SylarelHost load|run|cost|criteria [--option value ...]");
                return 2;
            }
            options = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                bool flag = i + 1 == args.Length || args[i + 1].StartsWith("--");
                options[args[i].TrimStart('-')] = flag ? "true" : args[++i];
            }
            Host.IsGeo = Option("geographic") == "true";
            Host.ProjectFile = Path.GetFullPath(Option("project") ?? "project.ncz");
            if (!Load())
                return 1;
            if (args[0] == "load")
                return 0;

            // Behind the licence gate: the operators come straight from the module's provider.
            var provider = new CorridorAnalysisOperatorProvider();
            var prepare = provider.Operators.GetItem(0);
            var load = Option("load");
            if (load != null)
                Console.WriteLine("LoadFrom: " + prepare.LoadFrom(File.ReadAllText(load)));
            Input(prepare, 0, "terrain", f => new AsciiGridGeoFunction(f));
            Input(prepare, 1, "cost", f => new AsciiGridGeoFunction(f));
            Input(prepare, 2, "limit", SylarelTable.Load);
            Input(prepare, 3, "prohibited", SylarelTable.Load);
            Input(prepare, 4, "specials", SylarelTable.Load);
            Set(prepare, "resolution", "resolution", int.Parse);
            Set(prepare, "unitCost", "unit-cost", Number);
            Set(prepare, "unitCostOzelYapilar", "special-unit-cost", Number);
            Set(prepare, "criterias", "criteria", File.ReadAllText);

            int exit = 0;
            if (args[0] == "criteria")
            {
                var button = (ButtonVariable)prepare.Variables.GetNamedVariables().Single(v => v.Name == "criterias");
                var before = button.Value;
                button.PerformClick(0);
                Console.WriteLine(ReferenceEquals(before, button.Value) ? "Cancelled." : button.Value);
            }
            else
            {
                var op = provider.Operators.GetItem(args[0] == "run" ? 1 : 2);
                Workflow.Link(prepare, op, 0);
                Input(op, 1, args[0] == "run" ? "points" : "lines", SylarelTable.Load);
                Set(op, "alternativeCount", "alternatives", int.Parse);
                Set(op, "uniquenessOfAlternatives", "uniqueness", int.Parse);
                Set(op, "favorSpecials", "favor-specials", bool.Parse);
                Set(op, "middlePointMode", "mode", int.Parse);
                var result = Workflow.Run(op);
                Console.WriteLine("Run: " + (result.Success ? "success" : "failed") + (string.IsNullOrEmpty(result.Message) ? "" : " - " + result.Message));
                if (result.Success)
                    Print((ISpatialTable)op.Output.Data);
                exit = result.Success ? 0 : 1;
            }
            var save = Option("save");
            if (save != null)
                File.WriteAllText(save, prepare.SaveTo());
            return exit;
        }

        private static string Option(string name) => options.TryGetValue(name, out var value) ? value : null;

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Calls the loader's export and the init pointer it returns, as the host does.</summary>
        private static bool Load()
        {
            IntPtr init = IntPtr.Zero, close = IntPtr.Zero;
            bool loaded = Sylarel.Interop.Main.EXTPROCS34(ref init, ref close, Marshal.GetIUnknownForObject(Host));
            Console.WriteLine("EXTPROCS34: " + loaded);
            if (!loaded)
                return false;

            var block = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TModuleInfo)));
            var strings = new[] { Environment.UserName, "1.0", "tr", typeof(Sylarel.Interop.Main).Assembly.Location }.Select(Marshal.StringToHGlobalAnsi).ToArray();
            try
            {
                for (int i = 0; i < Marshal.SizeOf(typeof(TModuleInfo)); i++)
                    Marshal.WriteByte(block, i, 0);
                // Mono hands back the loader's own delegate for its pointer, so it is invoked untyped.
                var handler = Marshal.GetDelegateForFunctionPointer(init, typeof(ModuleInitializeHandler));
                bool initialized = (bool)handler.DynamicInvoke(strings[0], strings[1], strings[2], block, strings[3], IntPtr.Zero);
                Console.WriteLine("Init: " + initialized);
                if (!initialized)
                    return false;
                var info = (TModuleInfo)Marshal.PtrToStructure(block, typeof(TModuleInfo));
                Console.WriteLine($"Module: {info.Name} - {info.Description}, {info.Author}, version {info.Version}, {info.Date:yyyy-MM-dd}");
            }
            finally
            {
                Marshal.FreeHGlobal(block);
                foreach (var s in strings)
                    Marshal.FreeHGlobal(s);
            }

            Console.WriteLine("NE_LOADED: " + Host.RaiseAfterEvent(SylarelEventType.NE_LOADED));
            Console.WriteLine("Operator providers: " + (Workflow.OperatorProviders.Count == 0 ? "none"
                : string.Join(", ", Workflow.OperatorProviders.Select(p => p.Caption))));
            return true;
        }

        private static void Input(ISylarelOperator op, int index, string option, Func<string, object> read)
        {
            var file = Option(option);
            if (file != null)
                Workflow.Link(new DataSourceOperator(Path.GetFileName(file), "", () => read(file)), op, index);
        }

        private static void Set<T>(ISylarelOperator op, string variable, string option, Func<string, T> parse)
        {
            var text = Option(option);
            if (text != null)
                op.Variables.GetNamedVariables().Single(v => v.Name == variable).Value = parse(text);
        }

        private static void Print(ISpatialTable table)
        {
            Console.WriteLine("Id;MaxSlope;TotalCost;Length;AvgSlope;POLY");
            table.Open();
            while (table.Next())
            {
                var row = table.Current;
                Console.WriteLine(string.Join(";", new[] { "Id", "MaxSlope", "TotalCost", "Length", "AvgSlope", "POLY" }
                    .Select(c => Convert.ToString(row[c], CultureInfo.InvariantCulture))));
            }
            table.Close();
        }
    }
}
