using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Intermec.Application.SmartSystems.SSCreateSdCard
{
    public partial class SDMain : Form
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
            this.DeviceLabel = new Label();
            this.DeviceComboBox = new ComboBox();
            this.DestinationLabel = new Label();
            this.DestinationComboBox = new ComboBox();
            this.CreateButton = new Button();
            this.SuspendLayout();
            // 
            // DeviceLabel
            // 
            this.DeviceLabel.AutoSize = true;
            this.DeviceLabel.Location = new Point(12, 15);
            this.DeviceLabel.Name = "DeviceLabel";
            this.DeviceLabel.Size = new System.Drawing.Size(44, 13);
            this.DeviceLabel.TabIndex = 0;
            this.DeviceLabel.Text = "Device:";
            // 
            // DeviceComboBox
            // 
            this.DeviceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DeviceComboBox.Location = new Point(85, 12);
            this.DeviceComboBox.Name = "DeviceComboBox";
            this.DeviceComboBox.Size = new System.Drawing.Size(162, 21);
            this.DeviceComboBox.TabIndex = 1;
            // 
            // DestinationLabel
            // 
            this.DestinationLabel.AutoSize = true;
            this.DestinationLabel.Location = new Point(12, 45);
            this.DestinationLabel.Name = "DestinationLabel";
            this.DestinationLabel.Size = new System.Drawing.Size(63, 13);
            this.DestinationLabel.TabIndex = 2;
            this.DestinationLabel.Text = "Destination:";
            // 
            // DestinationComboBox
            // 
            this.DestinationComboBox.Location = new Point(85, 42);
            this.DestinationComboBox.Name = "DestinationComboBox";
            this.DestinationComboBox.Size = new System.Drawing.Size(162, 21);
            this.DestinationComboBox.TabIndex = 3;
            // 
            // CreateButton
            // 
            this.CreateButton.Location = new Point(172, 75);
            this.CreateButton.Name = "CreateButton";
            this.CreateButton.Size = new System.Drawing.Size(75, 23);
            this.CreateButton.TabIndex = 4;
            this.CreateButton.Text = "Create";
            this.CreateButton.Click += new EventHandler(this.CreateButton_Click);
            // 
            // SDMain
            // 
            this.AcceptButton = this.CreateButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(259, 110);
            this.Controls.Add(this.CreateButton);
            this.Controls.Add(this.DestinationComboBox);
            this.Controls.Add(this.DestinationLabel);
            this.Controls.Add(this.DeviceComboBox);
            this.Controls.Add(this.DeviceLabel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SDMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Create SD Card";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label DeviceLabel;
        private System.Windows.Forms.ComboBox DeviceComboBox;
        private System.Windows.Forms.Label DestinationLabel;
        private System.Windows.Forms.ComboBox DestinationComboBox;
        private System.Windows.Forms.Button CreateButton;
    }
}
