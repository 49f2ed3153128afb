using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using AlriVia.Properties;
using Xunit;

namespace AlriVia.Tests
{
    public class LoginTests : Prueba
    {
        private Login AbrirLogin()
        {
            this.AbrirMenu();
            return (Login)Campo(this.menu, "login");
        }

        private static string Pulsar(Login login, string usuario, string clave)
        {
            ((TextBox)Campo(login, "userBox")).Text = usuario;
            ((TextBox)Campo(login, "passBox")).Text = clave;
            return Mensaje(() => ((Button)Campo(login, "loginButton")).PerformClick());
        }

        private static string Texto(string clave)
        {
            return WinFromStrings.ResourceManager.GetString(clave, CultureInfo.CurrentCulture);
        }

        [Fact]
        public void EmptyFieldsShowTheErrorOfTheEmptyField()
        {
            Login login = this.AbrirLogin();

            Assert.Equal("Usuario o Email no válidos", Pulsar(login, " ", "ana123"));
            Assert.Equal("Contraseña no válida. Inténtelo de nuevo", Pulsar(login, "ana", ""));
            Assert.True(((Button)Campo(login, "loginButton")).Enabled);
        }

        [Fact]
        public void UnreachableServiceOrAReplyThatIsNotJsonShowsAnErrorAndEnablesTheButtonAgain()
        {
            Login login = this.AbrirLogin();

            Assert.Equal(Texto("login_error_3"), Pulsar(login, "ana", "ana123"));
            Assert.True(((Button)Campo(login, "loginButton")).Enabled);
            Assert.Equal("", Settings.Default.usr_hash);

            // A web server's error page where the service should answer.
            using (HttpListener pagina = new HttpListener())
            {
                pagina.Prefixes.Add("http://127.0.0.1:" + Servicio.PuertoLibre() + "/");
                pagina.Start();
                Settings.Default["url_servicio"] = pagina.Prefixes.First() + "app/servicio.php";
                pagina.BeginGetContext(r =>
                {
                    HttpListenerResponse respuesta = pagina.EndGetContext(r).Response;
                    respuesta.StatusCode = 500;
                    respuesta.Close(Encoding.UTF8.GetBytes("<html><body>Error</body></html>"), false);
                }, null);

                Assert.Equal(Texto("login_error_3"), Pulsar(login, "ana", "ana123"));
            }
            Assert.True(((Button)Campo(login, "loginButton")).Enabled);
        }

        [Fact]
        public void ServiceRefusalsShowTheServiceTextOrTheNotActivatedText()
        {
            this.servicio = new Servicio();
            Login login = this.AbrirLogin();

            Assert.Equal("Usuario o contraseña incorrectos", Pulsar(login, "ana", "mala"));
            Assert.Equal(Texto("login_error_3"), Pulsar(login, "bruno", "bruno123"));
            Assert.Equal("", Settings.Default.usr_hash);
        }

        [Fact]
        public void ActiveUserSavesTheSessionAndStartsTracking()
        {
            this.servicio = new Servicio();
            Login login = this.AbrirLogin();
            ((TextBox)Campo(login, "userBox")).Text = "ana@taller.example";
            ((TextBox)Campo(login, "passBox")).Text = "ana123";

            ((Button)Campo(login, "loginButton")).PerformClick();
            Esperar(() => Abierta<InfoWindow>() != null);

            Assert.False(login.Visible);
            Assert.Equal("u7f3a9b1", Settings.Default.usr_hash);
            Assert.Equal("c4d230807bd920cb0bfc7a06824a4c77", Settings.Default.email_usuario_md5);
            Assert.Equal("e5a1c0de", Settings.Default.usuario_empresa_hash);
            Assert.Equal("S", Settings.Default.usuario_empresa_ver_tarjeta);
            Assert.True(((Timer)Campo(this.menu, "timerHorasMenuItem")).Enabled);
            Assert.NotNull(Campo(this.menu, "globalMouseHook"));
        }
    }
}
