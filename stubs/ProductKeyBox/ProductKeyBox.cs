// Stand-in for the maker's ProductKeyBox dialog: a WinForms form that asks for an activation key in parts.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ProductKeyBox
{
    public class ProductKeyBox : Form
    {
        private readonly TextBox[] parts;
        private readonly Label errorLabel = new Label { AutoSize = true, ForeColor = Color.Firebrick, MaximumSize = new Size(420, 0) };

        /// <summary>
        /// A box per part of the key, filled from keyParts where given, with errorMessage shown
        /// under them.
        /// </summary>
        public ProductKeyBox(int partCount, string[] keyParts, string errorMessage)
        {
            Text = "Activation key";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);
            parts = Enumerable.Range(0, partCount).Select(i => new TextBox { Width = 70, Text = keyParts?.ElementAtOrDefault(i) ?? "" }).ToArray();
            var boxes = new FlowLayoutPanel { AutoSize = true };
            boxes.Controls.AddRange(parts);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            layout.Controls.AddRange(new Control[] { new Label { Text = "Please enter the activation key.", AutoSize = true }, boxes, errorLabel, buttons });
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
            ErrorMessage = errorMessage;
        }

        public string[] KeyParts => parts.Select(p => p.Text.Trim()).ToArray();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ErrorMessage
        {
            get { return errorLabel.Text; }
            set { errorLabel.Text = value ?? ""; }
        }
    }
}
