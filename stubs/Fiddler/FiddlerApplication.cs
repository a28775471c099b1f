// Stand-in for Fiddler, the web-debugging proxy that loads the extension: a main window with its
// main menu and a command box, loading of extension assemblies named on the command line, and a
// proxy on port 8888 that hands each request to the extensions. It has no upstream: a request
// that no extension answers gets 502.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Fiddler
{
    public class MainWindow : Form
    {
        public MainMenu mnuMain = new MainMenu();
        public TextBox txtExec = new TextBox();

        public MainWindow()
        {
            Text = "Fiddler (stand-in)";
            Menu = mnuMain;
            txtExec.Dock = DockStyle.Bottom;
            Controls.Add(txtExec);
        }
    }

    public static class FiddlerApplication
    {
        public static MainWindow UI;
        static List<IFiddlerExtension> extensions = new List<IFiddlerExtension>();

        [STAThread]
        public static void Main(string[] args)
        {
            UI = new MainWindow();
            // An extension's own libraries are found beside it, whatever version it asks for.
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs e)
            {
                foreach (string file in args)
                {
                    string dll = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), new AssemblyName(e.Name).Name + ".dll");
                    if (File.Exists(dll)) return Assembly.LoadFrom(dll);
                }
                return null;
            };
            foreach (string file in args)
                LoadExtensions(Assembly.LoadFrom(file));

            UI.txtExec.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.KeyCode != Keys.Enter) return;
                foreach (IFiddlerExtension ext in extensions)
                    if (ext is IHandleExecAction) ((IHandleExecAction)ext).OnExecAction(UI.txtExec.Text);
                UI.txtExec.Clear();
            };
            UI.FormClosing += delegate
            {
                foreach (IFiddlerExtension ext in extensions) ext.OnBeforeUnload();
            };

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:8888/");
            listener.Start();
            new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(delegate { Answer(ctx); });
                }
            }) { IsBackground = true }.Start();

            Application.Run(UI);
        }

        static void LoadExtensions(Assembly assembly)
        {
            // Only the attribute's presence is checked here; Fiddler also compares its Version
            // with its own and refuses extensions that ask for a newer release.
            if (assembly.GetCustomAttributes(typeof(RequiredVersionAttribute), false).Length == 0) return;
            foreach (Type t in assembly.GetExportedTypes())
            {
                if (t.IsClass && !t.IsAbstract && typeof(IFiddlerExtension).IsAssignableFrom(t))
                {
                    IFiddlerExtension ext = (IFiddlerExtension)Activator.CreateInstance(t);
                    ext.OnLoad();
                    extensions.Add(ext);
                }
            }
        }

        static void Answer(HttpListenerContext ctx)
        {
            MemoryStream body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            // The URL as the client sent it, without its scheme: a proxy request names the host.
            string raw = ctx.Request.RawUrl;
            int scheme = raw.IndexOf("://");
            Session oSession = new Session(scheme > -1 ? raw.Substring(scheme + 3) : ctx.Request.UserHostName + raw, body.ToArray());
            try
            {
                // This stub calls only AutoTamperRequestBefore and just prints an extension's
                // exception. Fiddler also calls the other IAutoTamper hooks as the session goes
                // on.
                foreach (IFiddlerExtension ext in extensions)
                    if (ext is IAutoTamper) ((IAutoTamper)ext).AutoTamperRequestBefore(oSession);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }

            HttpListenerResponse response = ctx.Response;
            if (!oSession.answered)
            {
                oSession.responseCode = 502;
                oSession.ResponseBody = System.Text.Encoding.UTF8.GetBytes("No extension answered " + oSession.fullUrl);
            }
            response.StatusCode = oSession.responseCode;
            foreach (KeyValuePair<string, string> header in oSession.oResponse.headers)
            {
                if (header.Key == "Content-Type") response.ContentType = header.Value;
                else response.Headers[header.Key] = header.Value;
            }
            response.ContentLength64 = oSession.ResponseBody.Length;
            response.OutputStream.Write(oSession.ResponseBody, 0, oSession.ResponseBody.Length);
            response.Close();
        }
    }
}
