// Stand-in for the Sylarel host SDK: the host's application object and object collections
// (Sylarel.Interop.NcApi), written from how NcKoridor calls them. HostSylarel is the object the
// host hands to its modules; collections own copies of what is added and hand out copies.
using System;
using System.Collections.Generic;
using Sylarel.Interop.Extensions.BDialog;
using Sylarel.Interop.Modules;
using Sylarel.Interop.NMath;

namespace Sylarel.Interop.NcApi
{
    public interface ISylarel6BackRef
    {
    }

    public enum NcObjectType
    {
        LS = 7
    }

    public interface ISylarelObjectCollection
    {
        int NumElem { get; }
        void Add(SylarelObject obj, ISylarel6BackRef backRef, PPLineType poly, IntPtr reserved);
        void Get(int index, ref SylarelObjectEx obj);
        void Get(int index, ref SylarelObject obj, ref ISylarel6BackRef backRef, ref PPLineType poly, IntPtr reserved);
        void DestroyAllObjects();
    }

    public interface ISylarelProgressBar
    {
        void _ShowPercent(int max, int min, int position, string caption);
        void _UpdatePercent(int position);
        void _ClosePercent();
    }

    public interface ISylarelUtils
    {
        ISylarelProgressBar ProgressBar { get; }
        ISylarelDialogUtils DialogUtils { get; }
    }

    public interface ICoorMapper
    {
        bool IsGeo { get; }
    }

    public interface IObjectDraw
    {
        ICoorMapper CoorMapper { get; }
    }

    public interface IUnitSettings
    {
        string FormatCoorNP(ref Projection projection, ref Coor coor);
        string FormatCoorEP(ref Projection projection, ref Coor coor);
    }

    public interface IInterfaceListSafecall
    {
    }

    public interface ISylarelRibbonManager
    {
        IInterfaceListSafecall GetRIBAsGUIDetailsList(string ribFile, string name, string filter, IntPtr hInstance, object module);
        void RegisterMenu(IInterfaceListSafecall list, object module);
    }

    public interface ISylarel
    {
        IObjectDraw ObjectDraw { get; }
        IUnitSettings US { get; }
        SylarelObject NewObject(Cases tag);
        PPLineType NewPoly();
        void DisposePoly(PPLineType poly);
        ISylarelObjectCollection NewCollection(int objectType);
        ISylarel6BackRef NewBackRef(int reference);
        void PutPLineExt(ref SylarelObject obj, PPLineType poly);
        string GetStringParam(NMSTRING param);
        T GetInterfaceByName<T>() where T : class;
        void RegisterModule(ISylarelModuleEvents module);
    }

    internal class BackRef : ISylarel6BackRef
    {
    }

    internal class ObjectCollection : ISylarelObjectCollection
    {
        private readonly List<Tuple<SylarelObject, ISylarel6BackRef, PPLineType>> items =
            new List<Tuple<SylarelObject, ISylarel6BackRef, PPLineType>>();

        public int NumElem => items.Count;

        public void Add(SylarelObject obj, ISylarel6BackRef backRef, PPLineType poly, IntPtr reserved)
        {
            items.Add(Tuple.Create(obj?.Copy(), backRef, poly?.Copy()));
        }

        public void Get(int index, ref SylarelObjectEx obj)
        {
            var item = items[index];
            obj.O = item.Item1?.Copy();
            obj.BackRef = item.Item2;
            obj.P = item.Item3?.Copy();
        }

        public void Get(int index, ref SylarelObject obj, ref ISylarel6BackRef backRef, ref PPLineType poly, IntPtr reserved)
        {
            var item = items[index];
            obj = item.Item1?.Copy();
            backRef = item.Item2;
            poly = item.Item3?.Copy();
        }

        public void DestroyAllObjects()
        {
            items.Clear();
        }
    }

    /// <summary>Prints progress to the error stream, one line for each whole percent.</summary>
    internal class ConsoleProgressBar : ISylarelProgressBar
    {
        private int max;
        private int lastPercent;
        private string caption;

        public void _ShowPercent(int max, int min, int position, string caption)
        {
            this.max = Math.Max(1, max - min);
            this.caption = caption;
            lastPercent = -1;
            _UpdatePercent(position);
        }

        public void _UpdatePercent(int position)
        {
            int percent = (int)(100L * position / max);
            if (percent != lastPercent)
            {
                lastPercent = percent;
                Console.Error.Write("\r" + caption + " %" + percent);
            }
        }

        public void _ClosePercent()
        {
            Console.Error.WriteLine();
        }
    }

    internal class SylarelUtils : ISylarelUtils
    {
        public ISylarelProgressBar ProgressBar { get; } = new ConsoleProgressBar();
        public ISylarelDialogUtils DialogUtils { get; } = new ConsoleDialogUtils();
    }

    /// <summary>The host's application object, with the project settings NcKoridor reads.</summary>
    public class HostSylarel : ISylarel, IObjectDraw, ICoorMapper, IUnitSettings
    {
        private readonly SylarelUtils utils = new SylarelUtils();

        /// <summary>The modules registered for the host's events.</summary>
        public List<ISylarelModuleEvents> Modules { get; } = new List<ISylarelModuleEvents>();

        /// <summary>The open project's NCZ file.</summary>
        public string ProjectFile { get; set; } = string.Empty;

        /// <summary>Whether the project's coordinates are geographic.</summary>
        public bool IsGeo { get; set; }

        public IObjectDraw ObjectDraw => this;
        public ICoorMapper CoorMapper => this;
        public IUnitSettings US => this;

        public SylarelObject NewObject(Cases tag)
        {
            return new SylarelObject(tag);
        }

        public PPLineType NewPoly()
        {
            return new PPLineType();
        }

        /// <summary>Managed polys need no release.</summary>
        public void DisposePoly(PPLineType poly)
        {
        }

        public ISylarelObjectCollection NewCollection(int objectType)
        {
            return new ObjectCollection();
        }

        public ISylarel6BackRef NewBackRef(int reference)
        {
            return new BackRef();
        }

        /// <summary>Stores the poly's name as the object's polyline name.</summary>
        public void PutPLineExt(ref SylarelObject obj, PPLineType poly)
        {
            obj.PLine.PolyName = poly?.Name as string;
        }

        public string GetStringParam(NMSTRING param)
        {
            return ProjectFile;
        }

        /// <summary>The host has utilities and no ribbon.</summary>
        public T GetInterfaceByName<T>() where T : class
        {
            return utils as T;
        }

        public void RegisterModule(ISylarelModuleEvents module)
        {
            Modules.Add(module);
        }

        /// <summary>Raises a host event after it happened, to every registered module.</summary>
        public bool RaiseAfterEvent(SylarelEventType e)
        {
            bool handled = true;
            foreach (var module in Modules)
                handled &= module.AfterEvent(new SylarelEventArgs(e));
            return handled;
        }

        public string FormatCoorNP(ref Projection projection, ref Coor coor)
        {
            return coor.Y.ToString("F" + projection.Decimals, System.Globalization.CultureInfo.InvariantCulture);
        }

        public string FormatCoorEP(ref Projection projection, ref Coor coor)
        {
            return coor.X.ToString("F" + projection.Decimals, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
