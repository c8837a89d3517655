using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    public partial class FileHandler : Form
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FileHandler));
            this.ProgressBar1 = new ProgressBar();
            this.Label1 = new Label();
            this.Label2 = new Label();
            this.SuspendLayout();
            // 
            // ProgressBar1
            // 
            this.ProgressBar1.Location = new Point(12, 50);
            this.ProgressBar1.Maximum = 10000;
            this.ProgressBar1.Name = "ProgressBar1";
            this.ProgressBar1.Size = new System.Drawing.Size(235, 22);
            this.ProgressBar1.TabIndex = 0;
            this.ProgressBar1.UseWaitCursor = true;
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new Point(12, 22);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(67, 13);
            this.Label1.TabIndex = 1;
            this.Label1.Text = "Copying file: ";
            this.Label1.UseWaitCursor = true;
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Location = new Point(85, 22);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(0, 13);
            this.Label2.TabIndex = 2;
            this.Label2.UseWaitCursor = true;
            // 
            // FileHandler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(259, 84);
            this.ControlBox = false;
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.ProgressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(265, 116);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(265, 116);
            this.Name = "FileHandler";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Creation In Progress";
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        
        private System.Windows.Forms.ProgressBar ProgressBar1;
        private System.Windows.Forms.Label Label1;
        private System.Windows.Forms.Label Label2;
    }
}
