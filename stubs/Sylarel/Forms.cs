// Stand-in for the Sylarel host SDK: the host's dialog base and grid control
// (Sylarel.Windows.Forms, NETUtils.GUI.UsrCtrlDataGrid), plain WinForms subclasses written from how
// NcKoridor calls them.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sylarel.Windows.Forms
{
    /// <summary>A dialog with a banner (logo, primary and secondary text, help button) and a footer
    /// with OK and Cancel.</summary>
    public class SylarelForm : Form
    {
        private readonly PictureBox logo = new PictureBox { Dock = DockStyle.Left, Width = 32, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Label primary = new Label { Dock = DockStyle.Top, Height = 20, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label secondary = new Label { Dock = DockStyle.Fill };
        private readonly Button help = new Button { Dock = DockStyle.Right, Width = 24, Text = "?" };
        private readonly Panel banner = new Panel { Dock = DockStyle.Top, Height = 48 };

        public SylarelForm()
        {
            banner.Controls.Add(secondary);
            banner.Controls.Add(primary);
            banner.Controls.Add(help);
            banner.Controls.Add(logo);
            help.Click += (s, e) => ButtonHelpClick?.Invoke(this, e);
            Footer = new FormFooterPanel();
            Controls.Add(banner);
            Controls.Add(Footer);
        }

        public event EventHandler ButtonHelpClick;

        public FormFooterPanel Footer { get; }

        public Image BannerLogo
        {
            get { return logo.Image; }
            set { logo.Image = value; }
        }

        public string PrimaryText
        {
            get { return primary.Text; }
            set { primary.Text = value; }
        }

        public string SecondaryText
        {
            get { return secondary.Text; }
            set { secondary.Text = value; }
        }

        /// <summary>Whether the host keeps the dialog's size and place between uses.</summary>
        public bool StoreSettings { get; set; }

        /// <summary>Banner and footer take the outer edges before the dialog's own panels.</summary>
        protected override void OnLoad(EventArgs e)
        {
            banner.SendToBack();
            Footer.SendToBack();
            base.OnLoad(e);
        }
    }

    public class FormFooterPanel : Panel
    {
        public enum FooterButtons
        {
            OK,
            OK_Cancel
        }

        public enum ButtonType
        {
            OK,
            Cancel
        }

        private readonly Button ok = new Button { Text = "OK", Dock = DockStyle.Right };
        private readonly Button cancel = new Button { Text = "İptal", Dock = DockStyle.Right };
        private FooterButtons buttons;

        public FormFooterPanel()
        {
            Dock = DockStyle.Bottom;
            Height = 32;
            Controls.Add(ok);
            Controls.Add(cancel);
            Buttons = FooterButtons.OK;
        }

        public FooterButtons Buttons
        {
            get { return buttons; }
            set
            {
                buttons = value;
                cancel.Visible = value == FooterButtons.OK_Cancel;
            }
        }

        public Button this[ButtonType type] => type == ButtonType.OK ? ok : cancel;
    }
}

namespace NETUtils.GUI.UsrCtrlDataGrid
{
    public class csDataGridView : DataGridView
    {
    }
}
