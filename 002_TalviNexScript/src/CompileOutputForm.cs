using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace TalviNex.Script
{
    /// <summary>
    /// Shows the compiler output of a failed script build and lets the user retry, ignore
    /// warnings or abort.
    /// </summary>
    public class CompileOutputForm : Form
    {
        private TextBox outputBox = new TextBox();
        private Button retryButton = new Button();
        private Button ignoreButton = new Button();
        private Button abortButton = new Button();

        public CompileOutputForm()
        {
            this.Text = "Script compile output";
            this.ClientSize = new Size( 640, 360 );
            this.StartPosition = FormStartPosition.CenterScreen;

            outputBox.Multiline = true;
            outputBox.ReadOnly = true;
            outputBox.WordWrap = false;
            outputBox.ScrollBars = ScrollBars.Both;
            outputBox.Font = new Font( FontFamily.GenericMonospace, 9 );
            outputBox.SetBounds( 8, 8, 624, 308 );
            outputBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            AddButton( retryButton, "&Retry", DialogResult.Retry, 392 );
            AddButton( ignoreButton, "&Ignore", DialogResult.Ignore, 472 );
            AddButton( abortButton, "&Abort", DialogResult.Abort, 552 );
            this.Controls.Add( outputBox );

            this.AcceptButton = retryButton;
            // Escape counts as Abort.
            this.CancelButton = abortButton;
        }

        private void AddButton( Button button, string text, DialogResult result, int left )
        {
            button.Text = text;
            button.DialogResult = result;
            button.SetBounds( left, 326, 80, 26 );
            button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.Controls.Add( button );
        }

        /// <summary>
        /// The compiler's output lines.
        /// </summary>
        public StringCollection Output
        {
            set
            {
                var lines = new string[ value.Count ];
                value.CopyTo( lines, 0 );
                outputBox.Lines = lines;
            }
        }

        /// <summary>
        /// Whether Ignore is offered (the output holds warnings alone).
        /// </summary>
        public bool CanIgnore
        {
            set
            {
                ignoreButton.Enabled = value;
            }
        }

        protected override void OnFormClosing( FormClosingEventArgs e )
        {
            // Closing the window counts as Abort, else the caller would compile again and show
            // the same output forever.
            if ( this.DialogResult == DialogResult.Cancel || this.DialogResult == DialogResult.None )
            {
                this.DialogResult = DialogResult.Abort;
            }
            base.OnFormClosing( e );
        }
    }
}
