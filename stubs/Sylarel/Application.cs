// Stand-in for the Sylarel host SDK: the application object, licence utility, dialogs and
// helpers (Sylarel.Interop, NETUtils), written from how NcKoridor calls them. Dialog helpers print
// to the console; the licence utility always refuses.
using System;
using System.Windows.Forms;
using Sylarel.Interop.Extensions.BDialog;
using Sylarel.Interop.NcApi;
using Sylarel.Interop.NMath;

namespace Sylarel.Interop
{
    public enum SylarelResult
    {
        Ok = 0,
        NC_OK = Ok,
        SUCCESS = Ok,
        Error = 1
    }

    public struct Projection
    {
        public int Decimals;
    }

    public static class ISylarelExtensions
    {
        public static Projection Projection(ISylarel sylarel)
        {
            return new Projection { Decimals = sylarel.ObjectDraw.CoorMapper.IsGeo ? 8 : 3 };
        }
    }

    public interface ISylarelLicenseUtils
    {
        bool NC_CheckLicenceEx(string dllName, string licenceFile, ref string licenceText);
    }

    /// <summary>No licence server is reachable: every check is refused.</summary>
    internal class RefusingLicenseUtils : ISylarelLicenseUtils
    {
        public bool NC_CheckLicenceEx(string dllName, string licenceFile, ref string licenceText)
        {
            licenceText = string.Empty;
            return false;
        }
    }

    public class SylarelApplication
    {
        private SylarelApplication(ISylarel sylarel)
        {
            Sylarel = sylarel;
        }

        public static SylarelApplication Current { get; private set; }

        /// <summary>The host's main window; none under this stand-in.</summary>
        public static IWin32Window MainWindow => null;

        /// <summary>Sets up the application from the object the host hands its modules.</summary>
        public static void Start(ISylarel sylarel)
        {
            Current = new SylarelApplication(sylarel);
        }

        public ISylarel Sylarel { get; }

        public ISylarel Sylarel2 => Sylarel;

        public ISylarelLicenseUtils LicenseUtils { get; } = new RefusingLicenseUtils();

        public PPLineType NewPoly()
        {
            return Sylarel.NewPoly();
        }

        public void DisposePoly(PPLineType poly)
        {
            Sylarel.DisposePoly(poly);
        }

        public T GetInterfaceByName<T>() where T : class
        {
            return Sylarel.GetInterfaceByName<T>();
        }
    }
}

namespace Sylarel.Interop.Extensions.BDialog
{
    public enum NC_MessageType
    {
        Error
    }

    public interface ISylarelDialogUtils
    {
        void MessageEx(NC_MessageType type, string message);
    }

    internal class ConsoleDialogUtils : ISylarelDialogUtils
    {
        public void MessageEx(NC_MessageType type, string message)
        {
            Console.WriteLine(type + ": " + message);
        }
    }

    /// <summary>Reads pending console keys; true when one of them was Escape.</summary>
    public static class KeyboardManager
    {
        private static readonly bool hasConsole = !Console.IsInputRedirected;
        private static DateTime nextPoll;

        public static bool EscapePressed
        {
            get
            {
                if (!hasConsole || DateTime.UtcNow < nextPoll)
                    return false;
                nextPoll = DateTime.UtcNow.AddMilliseconds(100);
                bool pressed = false;
                try
                {
                    while (Console.KeyAvailable)
                        pressed |= Console.ReadKey(true).Key == ConsoleKey.Escape;
                }
                catch (InvalidOperationException)
                {
                }
                return pressed;
            }
        }
    }
}

namespace NETUtils
{
    public static class HelpManager
    {
        public static void HelpJump(uint helpId, string module)
        {
            Console.WriteLine("Help: " + module + " #" + helpId);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>The messages of the exception and its inner exceptions, one a line.</summary>
        public static string GetDetailedMessageText(this Exception e)
        {
            var text = e.Message;
            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                text += Environment.NewLine + inner.Message;
            return text;
        }
    }
}

namespace NETUtils.GUI
{
    public static class MessageBoxNET
    {
        public static DialogResult Show(string text)
        {
            Console.WriteLine(text);
            return DialogResult.OK;
        }
    }
}

namespace NETUtils.EventHandlers
{
    public delegate void ValueChangedEventHandler(object sender);
}
