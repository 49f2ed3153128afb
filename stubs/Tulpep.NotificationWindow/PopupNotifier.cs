// Stand-in for Tulpep.NotificationWindow, which no package registry here serves: a small popup
// window with the properties Menu.ShowNotification sets. Popup() shows a borderless top-most window
// at the bottom right of the screen, made on the thread of the program's windows, so it can be
// called from any thread; it goes away by itself after a few seconds. It appears without animation
// or gradient, so Scroll, ShowGrip and GradientPower change nothing.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
    public class PopupNotifier
    {
        private const int SEGUNDOS_VISIBLE = 8;
        private static readonly Size TAMANO = new Size(400, 100);
        private static readonly Font FUENTE_CONTENIDO = SystemFonts.DefaultFont;

        public string TitleText { get; set; } = "";
        public Font TitleFont { get; set; } = SystemFonts.CaptionFont;
        public string ContentText { get; set; } = "";
        public Color BodyColor { get; set; } = SystemColors.Control;
        public Color BorderColor { get; set; } = SystemColors.WindowFrame;
        public Color TitleColor { get; set; } = SystemColors.ControlText;
        public Color ContentColor { get; set; } = SystemColors.ControlText;
        public int HeaderHeight { get; set; } = 9;
        public bool ShowGrip { get; set; }
        public bool Scroll { get; set; }
        public bool ShowCloseButton { get; set; } = true;
        public Image Image { get; set; }
        public Padding ImagePadding { get; set; }
        public Size ImageSize { get; set; } = new Size(32, 32);
        public Padding TitlePadding { get; set; }
        public Padding ContentPadding { get; set; }
        public int GradientPower { get; set; }

        /// <summary>
        /// Raised on the thread of the program's windows when the window is clicked.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// Mono's X11 driver is not safe for windows made on two threads at once: a popup made on a
        /// thread of its own while the program made its first windows stayed unpainted, or Xlib
        /// crashed. So the window is made through the first form that has its handle, on that form's
        /// thread; before there is one (during start-up), on the calling thread, whose message loop
        /// then shows it.
        /// </summary>
        public void Popup()
        {
            Form abierta = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated);
            if (abierta != null)
            {
                abierta.BeginInvoke(new Action(() => this.CrearVentana().Show()));
            }
            else
            {
                this.CrearVentana().Show();
            }
        }

        private Form CrearVentana()
        {
            Rectangle pantalla = Screen.PrimaryScreen.WorkingArea;
            Form ventana = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = TAMANO,
                BackColor = this.BodyColor,
            };
            ventana.Location = new Point(pantalla.Right - ventana.Width - 10, pantalla.Bottom - ventana.Height - 10);
            ventana.Paint += this.Pintar;
            ventana.MouseClick += (sender, e) =>
            {
                this.Click?.Invoke(this, EventArgs.Empty);
                ventana.Close();
            };

            if (this.ShowCloseButton)
            {
                Label cerrar = new Label { Text = "×", ForeColor = this.TitleColor, AutoSize = true, Cursor = Cursors.Hand };
                cerrar.Location = new Point(ventana.Width - 20, this.HeaderHeight + 2);
                cerrar.Click += (sender, e) => ventana.Close();
                ventana.Controls.Add(cerrar);
            }

            System.Windows.Forms.Timer temporizador = new System.Windows.Forms.Timer { Interval = SEGUNDOS_VISIBLE * 1000 };
            temporizador.Tick += (sender, e) => ventana.Close();
            ventana.Shown += (sender, e) => temporizador.Start();
            ventana.FormClosed += (sender, e) => temporizador.Dispose();
            return ventana;
        }

        private void Pintar(object sender, PaintEventArgs e)
        {
            Form ventana = (Form)sender;
            using (SolidBrush borde = new SolidBrush(this.BorderColor))
            {
                e.Graphics.FillRectangle(borde, 0, 0, ventana.Width, this.HeaderHeight);
            }
            using (Pen borde = new Pen(this.BorderColor))
            {
                e.Graphics.DrawRectangle(borde, 0, 0, ventana.Width - 1, ventana.Height - 1);
            }

            int x = 0;
            if (this.Image != null)
            {
                e.Graphics.DrawImage(this.Image, this.ImagePadding.Left, this.HeaderHeight + this.ImagePadding.Top, this.ImageSize.Width, this.ImageSize.Height);
                x = this.ImagePadding.Left + this.ImageSize.Width + this.ImagePadding.Right;
            }

            int anchoTexto = ventana.Width - x - 20;
            int yTitulo = this.HeaderHeight + this.TitlePadding.Top;
            TextRenderer.DrawText(e.Graphics, this.TitleText, this.TitleFont, new Rectangle(x + this.TitlePadding.Left, yTitulo, anchoTexto, this.TitleFont.Height), this.TitleColor, TextFormatFlags.EndEllipsis);

            int yContenido = yTitulo + this.TitleFont.Height + this.TitlePadding.Bottom + this.ContentPadding.Top;
            Rectangle contenido = new Rectangle(x + this.ContentPadding.Left, yContenido, anchoTexto, ventana.Height - yContenido - this.ContentPadding.Bottom);
            TextRenderer.DrawText(e.Graphics, this.ContentText, FUENTE_CONTENIDO, contenido, this.ContentColor, TextFormatFlags.WordBreak);
        }
    }
}
