namespace AlriVia
{
    partial class TiempoInactivo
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TiempoInactivo));
            this.welcomelabel = new System.Windows.Forms.Label();
            this.msglabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // welcomelabel
            // 
            this.welcomelabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.welcomelabel.Location = new System.Drawing.Point(240, 20);
            this.welcomelabel.Name = "welcomelabel";
            this.welcomelabel.Size = new System.Drawing.Size(100, 20);
            this.welcomelabel.TabIndex = 0;
            this.welcomelabel.Text = "Bienvenido";
            this.welcomelabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // msglabel
            // 
            this.msglabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.msglabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msglabel.Location = new System.Drawing.Point(40, 80);
            this.msglabel.Name = "msglabel";
            this.msglabel.Size = new System.Drawing.Size(500, 70);
            this.msglabel.TabIndex = 1;
            this.msglabel.Text = "Complete el informe";
            // 
            // TiempoInactivo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.msglabel);
            this.Controls.Add(this.welcomelabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TiempoInactivo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Tiempo Inactivo";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label welcomelabel;
        private System.Windows.Forms.Label msglabel;
    }
}
