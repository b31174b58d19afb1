/*
 * Supplies a DataGridView editing control that accepts only number-like keys, along with the
 * column and cell types that make the grid use it. Every key press is marked handled, and the text
 * is rebuilt by hand. Digits are inserted at the caret over any selection, a comma or point
 * becomes a single '.', a minus is accepted only into empty or fully selected text, and backspace
 * deletes. Each text change flags the control as changed and tells the grid that the current cell
 * is dirty. NumberCell names the control as its edit type and keeps values as strings, and
 * NumberColumn uses NumberCell as its template.
 */
using System;
using System.Windows.Forms;
using System.Text;

namespace BelraVel.Cost.Controls {
    public class CorridorCustomTextBox: TextBox, IDataGridViewEditingControl {
        private DataGridView dataGridView;
        private bool valueChanged = false;
        private int rowIndex;
        /// <summary>
        /// Reused buffer for rebuilding Text; each edit empties it first.
        /// </summary>
        StringBuilder sb;
        public CorridorCustomTextBox() {
            sb = new StringBuilder();
        }

        protected override void OnLeave(EventArgs e) {
            base.OnLeave(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e) {
            // Marking the key handled up front stops the TextBox from inserting it, so any key not
            // matched below, letters included, is dropped; accepted keys are applied through
            // AddSingleChar or Remove.
            e.Handled = true;

            switch (e.KeyChar) {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    AddSingleChar(e.KeyChar);
                    break;
                case '.':
                case ',':
                    // A comma is stored as '.', and either is refused once the text already holds
                    // a point anywhere.
                    if (this.Text.Contains(".") == false) {
                        AddSingleChar('.');
                    }
                    break;
                case (char)0x8:
                    //BackSpace
                    if (this.Text.Length > 0) {
                        Remove();
                    }
                    break;
                case '-':
                    // A minus is allowed only when it would become the first character: the text
                    // is empty, or all of it is selected and being replaced.
                    if (this.Text.Length == 0 || this.SelectionLength == this.Text.Length) {
                        AddSingleChar(e.KeyChar);
                    }
                    break;
                case '/':
                    break;
            }
            base.OnKeyPress(e);
        }

        protected override void OnTextChanged(EventArgs e) {
            // Let the DataGridView know about the change so it can respond.
            valueChanged = true;
            // Text can change before the grid has attached the control, so the grid is notified
            // only once it is set.
            if (this.EditingControlDataGridView != null) {
                this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Replaces the selection with ch and puts the caret just after it. Example: text 12 with
        /// the caret at 1, no selection and ch 5 gives 152 with the caret at 2.
        /// </summary>
        void AddSingleChar(char ch) {
            int ix = this.SelectionStart + 1;
            this.sb.Remove(0, this.sb.Length);

            this.sb.Append(this.Text.Substring(0, this.SelectionStart));
            this.sb.Append(ch);
            this.sb.Append(this.Text.Substring(this.SelectionStart + this.SelectionLength));
            this.Text = this.sb.ToString();
            this.Select(ix, 0);
        }

        /// <summary>
        /// Deletes the selection if there is one, otherwise the character before the caret, and
        /// moves the caret back one. Example: 152 with the caret at 2 gives 12 with the caret at 1.
        /// With the caret at 0 and no selection, the text is rebuilt unchanged.
        /// </summary>
        void Remove() {
            int ix = this.SelectionStart;
            this.sb.Remove(0, this.sb.Length);
            if (this.SelectionLength > 0) {
                this.sb.Append(this.Text.Substring(0, this.SelectionStart));
                this.sb.Append(this.Text.Substring(this.SelectionStart + this.SelectionLength));
                this.Text = this.sb.ToString();
                this.Select(ix, 0);
            } else {
                if (this.SelectionStart > 0) {
                    this.sb.Append(this.Text.Substring(0, this.SelectionStart - 1));
                }
                this.sb.Append(this.Text.Substring(this.SelectionStart + this.SelectionLength));
                this.Text = this.sb.ToString();
                if (ix > 0) {
                    this.Select(ix - 1, 0);
                }
            }
        }

        #region IDataGridViewEditingControl interface implementation
        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle) {
            this.Font = dataGridViewCellStyle.Font;
            this.ForeColor = dataGridViewCellStyle.ForeColor;
            this.BackColor = dataGridViewCellStyle.BackColor;
        }

        public DataGridView EditingControlDataGridView {
            get {
                return dataGridView;
            }
            set {
                dataGridView = value;
            }
        }

        public object EditingControlFormattedValue {
            get {
                return this.Text;
            }
            set {
                // Non-string values are ignored, leaving the text as it was.
                if (value is string) {
                    this.Text = value as string;
                }
            }
        }

        public int EditingControlRowIndex {
            get {
                return rowIndex;
            }
            set {
                rowIndex = value;
            }
        }

        public bool EditingControlValueChanged {
            get {
                return valueChanged;
            }
            set {
                valueChanged = value;
            }
        }

        /// <summary>
        /// Claims every key, so the grid doesn't act on keys pressed while this control is editing.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey) {
            return true;
        }

        public Cursor EditingPanelCursor {
            get { return base.Cursor; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll) {

        }

        public bool RepositionEditingControlOnValueChange {
            get {
                return false;
            }
        }
        #endregion
    }

    public class NumberColumn: DataGridViewColumn {
        public NumberColumn():base(new NumberCell()) {
        }

        public override DataGridViewCell CellTemplate {
            get {
                return base.CellTemplate;
            }
            set {
                // Accepts null, or a template whose type is NumberCell or a type NumberCell is
                // assignable to; anything else throws.
                if (value != null && !value.GetType().IsAssignableFrom(typeof(NumberCell)))
                    throw new InvalidCastException("Must be a NumberCell");
                base.CellTemplate = value;
            }
        }
    }

    public class NumberCell: DataGridViewTextBoxCell {
        public NumberCell() {
            this.Style.Format = "d";
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle) {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }

        /// <summary>
        /// The grid creates a CorridorCustomTextBox when a cell of this type is edited.
        /// </summary>
        public override Type EditType {
            get {
                return typeof(CorridorCustomTextBox);
            }
        }

        /// <summary>
        /// Values are strings, which is why new rows start with an empty string.
        /// </summary>
        public override Type ValueType {
            get {
                return typeof(string);
            }
        }

        public override object DefaultNewRowValue {
            get {
                return string.Empty;
            }
        }
    }

}
