// Stand-in for the Sylarel host SDK: the workflow editor's operator model (Sylarel.Workflow), written
// from how NcKoridor calls it. Operators hold inputs, an output, named variables and left links; the
// workflow manager links operators, runs the upstream ones first and hands their output on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NETUtils.EventHandlers;
using Sylarel.Workflow.Variables;

namespace Sylarel.Workflow
{
    [Flags]
    public enum VariableAttibutes
    {
        None = 0,
        VisibleInUI = 1,
        Relation = 2,
        Optional = 4
    }

    public enum VariableType
    {
        Input
    }

    public interface ISylarelVariable
    {
        object Value { get; set; }
    }

    public interface ISylarelNamedVariable : ISylarelVariable
    {
        string Name { get; set; }
    }

    public interface ISylarelVariableCollection
    {
        int Count { get; }
        void Add(ISylarelVariable variable);
        IEnumerable<ISylarelNamedVariable> GetNamedVariables();
    }

    public interface ISylarelOperatorUIStyle
    {
        string Caption { get; set; }
        string Description { get; set; }
        string Comment { get; set; }
        string CategoryPath { get; set; }
        int HelpID { get; set; }
        string HelpFileName { get; set; }
        Color IconColor { get; set; }
        int ForeColor { get; set; }
        int BackColor { get; set; }
    }

    public interface ISylarelDataCollection
    {
        int Count { get; }
        void Add(object data);
        void Clear();
        object GetItem(int index);
    }

    public interface ISylarelOperatorInput
    {
        string DataType { get; }
        string Caption { get; }
        int MinCount { get; }
        int MaxCount { get; }
        ISylarelDataCollection DataCollection { get; }
    }

    public interface ISylarelOperatorOutput
    {
        string DataType { get; }
        string Caption { get; }
        object Data { get; set; }
    }

    public interface ISylarelRunResult
    {
        bool Success { get; set; }
        string Message { get; set; }
    }

    public interface ISylarelLink
    {
        ISylarelOperator From { get; }
        int ToIndex { get; }
    }

    public interface ISylarelDataType
    {
        string Name { get; }
        string Version { get; }
        string GUID { get; }
    }

    public interface ISylarelOperator
    {
        ISylarelOperatorUIStyle Style { get; set; }
        string GUID { get; set; }
        string ProviderGUID { get; set; }
        string Version { get; set; }
        ItemCollection<ISylarelOperatorInput> Inputs { get; }
        ISylarelOperatorOutput Output { get; set; }
        ISylarelVariableCollection Variables { get; }
        ItemCollection<ISylarelLink> LeftLinks { get; }
        bool LoadFrom(string xml);
        string SaveTo();
        ISylarelOperator Clone();
        ISylarelRunResult Run();
        void Done();
    }

    public interface ISylarelOperatorCollection
    {
        int Count { get; }
        void Add(ISylarelOperator item);
        ISylarelOperator GetItem(int index);
    }

    public interface ISylarelDataTypeCollection
    {
        int Count { get; }
        void Add(ISylarelDataType item);
        ISylarelDataType GetItem(int index);
    }

    public interface ISylarelOperatorProvider
    {
        string Caption { get; }
        string GUID { get; }
        ISylarelOperatorCollection Operators { get; }
        ISylarelDataTypeCollection DataTypes { get; }
    }

    /// <summary>An operator that can build its output while the workflow is being edited.</summary>
    public interface IOperatorDesignTimeSupport
    {
        void PrepareOutput();
    }

    public class ItemCollection<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public void Add(T item) => items.Add(item);

        public T GetItem(int index) => items[index];

        protected IEnumerable<T> Items => items;
    }

    internal class OperatorCollection : ItemCollection<ISylarelOperator>, ISylarelOperatorCollection
    {
    }

    internal class DataTypeCollection : ItemCollection<ISylarelDataType>, ISylarelDataTypeCollection
    {
    }

    internal class VariableCollection : ItemCollection<ISylarelVariable>, ISylarelVariableCollection
    {
        public IEnumerable<ISylarelNamedVariable> GetNamedVariables() => Items.OfType<ISylarelNamedVariable>();
    }

    internal class DataCollection : ISylarelDataCollection
    {
        private readonly List<object> items = new List<object>();

        public int Count => items.Count;
        public void Add(object data) => items.Add(data);
        public void Clear() => items.Clear();
        public object GetItem(int index) => index < items.Count ? items[index] : null;
    }

    internal class OperatorInput : ISylarelOperatorInput
    {
        public string DataType { get; set; }
        public string Caption { get; set; }
        public int MinCount { get; set; }
        public int MaxCount { get; set; }
        public ISylarelDataCollection DataCollection { get; } = new DataCollection();
    }

    internal class OperatorOutput : ISylarelOperatorOutput
    {
        public string DataType { get; set; }
        public string Caption { get; set; }
        public object Data { get; set; }
    }

    internal class RunResult : ISylarelRunResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    internal class Link : ISylarelLink
    {
        public ISylarelOperator From { get; set; }
        public int ToIndex { get; set; }
    }

    internal class DataType : ISylarelDataType
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string GUID { get; set; }
    }

    internal class OperatorStyle : ISylarelOperatorUIStyle
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string CategoryPath { get; set; }
        public int HelpID { get; set; }
        public string HelpFileName { get; set; }
        public Color IconColor { get; set; }
        public int ForeColor { get; set; }
        public int BackColor { get; set; }
    }

    public abstract class SylarelOperator : ISylarelOperator
    {
        public virtual ISylarelOperatorUIStyle Style { get; set; } = new OperatorStyle();
        public virtual string GUID { get; set; }
        public virtual string ProviderGUID { get; set; }
        public virtual string Version { get; set; }

        public ItemCollection<ISylarelOperatorInput> Inputs { get; } = new ItemCollection<ISylarelOperatorInput>();
        public ISylarelOperatorOutput Output { get; set; }
        public ISylarelVariableCollection Variables { get; } = new VariableCollection();
        public ItemCollection<ISylarelLink> LeftLinks { get; } = new ItemCollection<ISylarelLink>();

        public abstract ISylarelOperator Clone();
        public abstract ISylarelRunResult Run();
        public abstract void Done();

        /// <summary>The host's save: the operator's GUID and its named variables' values.</summary>
        public virtual string SaveTo()
        {
            return new XElement("Operator", new XAttribute("GUID", GUID ?? ""),
                Variables.GetNamedVariables().Select(v => new XElement("Variable", new XAttribute("Name", v.Name),
                    Convert.ToString(v.Value, CultureInfo.InvariantCulture)))).ToString();
        }

        /// <summary>Restores what SaveTo wrote: each variable's value in its current type, without
        /// raising ValueChanged.</summary>
        public virtual bool LoadFrom(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            if (root.Name != "Operator" || (string)root.Attribute("GUID") != GUID)
                return false;
            foreach (var element in root.Elements("Variable"))
            {
                var variable = Variables.GetNamedVariables().OfType<SylarelVariable>().FirstOrDefault(v => v.Name == (string)element.Attribute("Name"));
                variable?.Restore(variable.Value == null ? element.Value
                    : Convert.ChangeType(element.Value, variable.Value.GetType(), CultureInfo.InvariantCulture));
            }
            return true;
        }

        public void CloneTo(ISylarelOperator target)
        {
            CloneTo(this, target);
        }

        /// <summary>Copies the values of the named variables.</summary>
        public static void CloneTo(ISylarelOperator source, ISylarelOperator target)
        {
            foreach (var variable in source.Variables.GetNamedVariables())
            {
                var copy = target.Variables.GetNamedVariables().FirstOrDefault(v => v.Name == variable.Name);
                if (copy != null)
                    copy.Value = variable.Value;
            }
        }
    }

    /// <summary>A host layer operator: its output is data loaded from a file, also at design time.</summary>
    public class DataSourceOperator : SylarelOperator, IOperatorDesignTimeSupport
    {
        private readonly Func<object> load;

        public DataSourceOperator(string caption, string dataType, Func<object> load)
        {
            this.load = load;
            Style.Caption = caption;
            Output = SylarelWorkflowFactory._Create_ISylarelOperatorOutput(dataType, caption);
        }

        public void PrepareOutput()
        {
            Output.Data = load();
        }

        public override ISylarelRunResult Run()
        {
            PrepareOutput();
            return SylarelWorkflowFactory._Create_ISylarelRunResult(true, string.Empty);
        }

        public override ISylarelOperator Clone() => new DataSourceOperator(Style.Caption, Output.DataType, load);

        public override void Done()
        {
        }
    }

    public class WorkflowManager
    {
        public List<ISylarelOperatorProvider> OperatorProviders { get; } = new List<ISylarelOperatorProvider>();

        public void RegisterOperatorProvider(ISylarelOperatorProvider provider)
        {
            OperatorProviders.Add(provider);
        }

        /// <summary>Links an operator's output to another operator's input.</summary>
        public void Link(ISylarelOperator from, ISylarelOperator to, int toIndex)
        {
            to.LeftLinks.Add(new Link { From = from, ToIndex = toIndex });
        }

        /// <summary>Runs the linked upstream operators first, hands each output to the linked input,
        /// then runs the operator.</summary>
        public ISylarelRunResult Run(ISylarelOperator op)
        {
            for (int i = 0; i < op.LeftLinks.Count; i++)
            {
                var link = op.LeftLinks.GetItem(i);
                var result = Run(link.From);
                if (!result.Success)
                    return result;
                var input = op.Inputs.GetItem(link.ToIndex).DataCollection;
                input.Clear();
                if (link.From.Output.Data != null)
                    input.Add(link.From.Output.Data);
            }
            return op.Run();
        }
    }

    public static class SylarelWorkflowFactory
    {
        public static WorkflowManager _WorkflowManager { get; } = new WorkflowManager();

        public static ISylarelOperatorUIStyle _Create_ISylarelOperatorUIStyle_OperatorStyle(string categoryPath, Color iconColor)
            => new OperatorStyle { CategoryPath = categoryPath, IconColor = iconColor };

        public static ISylarelOperatorInput _Create_ISylarelOperatorInput(string dataType, string caption, int minCount, int maxCount)
            => new OperatorInput { DataType = dataType, Caption = caption, MinCount = minCount, MaxCount = maxCount };

        public static ISylarelOperatorOutput _Create_ISylarelOperatorOutput(string dataType, string caption)
            => new OperatorOutput { DataType = dataType, Caption = caption };

        public static ISylarelRunResult _Create_ISylarelRunResult(bool success, string message)
            => new RunResult { Success = success, Message = message };

        public static ISylarelOperatorCollection _Create_ISylarelOperatorCollection() => new OperatorCollection();

        public static ISylarelDataTypeCollection _Create_ISylarelDataTypeCollection() => new DataTypeCollection();

        public static ISylarelDataType _Create_ISylarelDataType(string name, string version, string guid)
            => new DataType { Name = name, Version = version, GUID = guid ?? name };

        public static ISylarelVariable _Create_ISylarelVariable_TrackBar(string caption, string description, int value,
            VariableAttibutes attributes, int maximum, int minimum, int smallChange, int largeChange)
            => new SylarelVariable(caption, description, value, attributes);

        public static ISylarelVariable _Create_ISylarelVariable_Double(string caption, string description, double value,
            VariableAttibutes attributes)
            => new SylarelVariable(caption, description, value, attributes);

        public static ISylarelVariable _Create_ISylarelVariable_Integer(string caption, string description, int value,
            VariableAttibutes attributes)
            => new SylarelVariable(caption, description, value, attributes);

        public static ISylarelVariable _Create_ISylarelVariable_Boolean(string caption, string description, bool value,
            VariableAttibutes attributes)
            => new SylarelVariable(caption, description, value, attributes);

        public static ISylarelVariable _Create_ISylarelVariable_ComboBoxSelectedIndex(string caption, string description,
            List<string> items, int selectedIndex, VariableAttibutes attributes, string format, bool sorted, bool editable,
            bool dropDownList)
            => new SylarelVariable(caption, description, selectedIndex, attributes);
    }
}

namespace Sylarel.Workflow.Variables
{
    public class SylarelVariable : ISylarelNamedVariable
    {
        private object value;

        public SylarelVariable(string caption, string description, object value, VariableAttibutes attributes)
        {
            Caption = caption;
            Description = description;
            this.value = value;
            Attributes = attributes;
        }

        public string Name { get; set; }
        public string Caption { get; }
        public string Description { get; }
        public VariableAttibutes Attributes { get; }

        public event ValueChangedEventHandler ValueChanged;

        public object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                ValueChanged?.Invoke(this);
            }
        }

        internal void Restore(object saved)
        {
            value = saved;
        }
    }

    public delegate void ButtonClickedEventHandler(ButtonVariable sender, int handle);

    public class ButtonVariable : SylarelVariable
    {
        public ButtonVariable(string caption, string value, string description, VariableAttibutes attributes, VariableType type)
            : base(caption, description, value, attributes)
        {
        }

        public event ButtonClickedEventHandler ButtonClicked;

        /// <summary>The workflow editor's click on the variable's button.</summary>
        public void PerformClick(int handle)
        {
            ButtonClicked?.Invoke(this, handle);
        }
    }
}
