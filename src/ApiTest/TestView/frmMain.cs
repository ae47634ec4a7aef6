/*
 * A small Windows Forms window with one button; each click opens a new frmClimaxDetect window, so
 * repeated clicks open several.
 */
using System;
using System.Windows.Forms;

namespace twitterAPforSV.ApiTest.TestView
{
    /// <summary>
    /// Main form of the API test view. It opens the test forms beside it.
    /// </summary>
    public class frmMain : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnClimaxDetect;

        public frmMain()
        {
            InitializeComponent();
        }

        private void btnClimaxDetect_Click(object sender, EventArgs e)
        {
            frmClimaxDetect form = new frmClimaxDetect();
            // Show is modeless, so this form stays usable while the opened window is up.
            form.Show();
        }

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
            this.btnClimaxDetect = new Button();
            this.SuspendLayout();
            //
            // btnClimaxDetect
            //
            this.btnClimaxDetect.Location = new System.Drawing.Point(12, 12);
            this.btnClimaxDetect.Name = "btnClimaxDetect";
            this.btnClimaxDetect.Size = new System.Drawing.Size(120, 23);
            this.btnClimaxDetect.TabIndex = 0;
            this.btnClimaxDetect.Text = "盛り上がり検出";
            this.btnClimaxDetect.UseVisualStyleBackColor = true;
            this.btnClimaxDetect.Click += new EventHandler(this.btnClimaxDetect_Click);
            //
            // frmMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.btnClimaxDetect);
            this.Name = "frmMain";
            this.Text = "frmMain";
            this.ResumeLayout(false);
        }
    }
}
