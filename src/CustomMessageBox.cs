using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DownloadManager
{
    /// <summary>
    /// A custom implementation of the MessageBox
    /// Currently used to display prompts to user
    /// in helper application
    /// </summary>
    public class CustomMessageBox : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnRetry;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// An empty constructor that initializes
        /// the elements of the CustomMessageBox
        /// </summary>
        public CustomMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that initializes
        /// the elements of the CustomMessageBox
        /// and assigns the name and caption
        /// of the custom message box
        /// </summary>
        public CustomMessageBox(string _caption, string _message)
        {
            InitializeComponent();
            // Message writes into label1, so InitializeComponent must run first or the label does
            // not exist yet.
            Caption = _caption;
            Message = _message;
        }

        /// <summary>
        /// The caption that is shown at the top
        /// of the message box
        /// </summary>
        private string caption;
        /// <summary>
        /// Setting Caption also sets the form's Text, so the title bar always shows the current
        /// caption.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set { caption = value; this.Text = caption;}
        }

        /// <summary>
        /// The message that is displayed in
        /// the custom message box
        /// </summary>
        private string message;
        /// <summary>
        /// Reading Message returns the stored field, not the label text, so edits made directly to
        /// label1 are not reflected here.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; this.label1.Text = this.message; }
        }

        /// <summary>
        /// An event handler that gets the control back
        /// to the caller after the abort button is clicked.
        /// The dialog result will be Abort
        /// </summary>
        private void btnAbort_Click(object sender, EventArgs e)
        {
            // ShowDialog returns whatever DialogResult holds when the form closes. Closing from
            // the title bar instead returns Cancel, which is neither Retry nor Abort.
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        /// <summary>
        /// An event handler that gets the control back
        /// to the caller after the retry button is clicked.
        /// The dialog result will be Retry
        /// </summary>
        private void btnRetry_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Retry;
            this.Close();            
        }

        /// <summary>
        /// The components container is released only when disposing from code, not from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnRetry = new System.Windows.Forms.Button();
            this.btnAbort = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DownloadManager.Properties.Resources.error_32;
            this.pictureBox1.Location = new System.Drawing.Point(13, 13);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // btnRetry
            // 
            this.btnRetry.Location = new System.Drawing.Point(375, 72);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new System.Drawing.Size(75, 23);
            this.btnRetry.TabIndex = 1;
            this.btnRetry.Text = "&Retry";
            this.btnRetry.UseVisualStyleBackColor = true;
            this.btnRetry.Click += new System.EventHandler(this.btnRetry_Click);
            // 
            // btnAbort
            // 
            this.btnAbort.Location = new System.Drawing.Point(294, 72);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(75, 23);
            this.btnAbort.TabIndex = 2;
            this.btnAbort.Text = "Abort";
            this.btnAbort.UseVisualStyleBackColor = true;
            this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(51, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(398, 64);
            this.label1.TabIndex = 3;
            this.label1.Text = "label1";
            // 
            // CustomMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(462, 110);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.btnRetry);
            this.Controls.Add(this.pictureBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CustomMessageBox";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
