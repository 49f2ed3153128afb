namespace AlriVia
{
    partial class Preferencias
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preferencias));
            this.checkBoxOpen = new System.Windows.Forms.CheckBox();
            this.checkBoxNotif = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxOpen
            // 
            this.checkBoxOpen.AutoSize = true;
            this.checkBoxOpen.Checked = true;
            this.checkBoxOpen.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxOpen.Location = new System.Drawing.Point(100, 90);
            this.checkBoxOpen.Name = "checkBoxOpen";
            this.checkBoxOpen.Size = new System.Drawing.Size(236, 20);
            this.checkBoxOpen.TabIndex = 1;
            this.checkBoxOpen.Text = "Abrir aplicación al iniciar el sistema";
            this.checkBoxOpen.UseVisualStyleBackColor = true;
            this.checkBoxOpen.CheckedChanged += new System.EventHandler(this.CheckBoxOpen_CheckedChanged);
            // 
            // checkBoxNotif
            // 
            this.checkBoxNotif.AutoSize = true;
            this.checkBoxNotif.Checked = true;
            this.checkBoxNotif.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNotif.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxNotif.Location = new System.Drawing.Point(100, 130);
            this.checkBoxNotif.Name = "checkBoxNotif";
            this.checkBoxNotif.Size = new System.Drawing.Size(157, 20);
            this.checkBoxNotif.TabIndex = 2;
            this.checkBoxNotif.Text = "Permitir notificaciones";
            this.checkBoxNotif.UseVisualStyleBackColor = true;
            this.checkBoxNotif.CheckedChanged += new System.EventHandler(this.CheckBoxNotif_CheckedChanged);
            // 
            // Preferencias
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.checkBoxNotif);
            this.Controls.Add(this.checkBoxOpen);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "Preferencias";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preferencias";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox checkBoxOpen;
        private System.Windows.Forms.CheckBox checkBoxNotif;
    }
}
