using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmlWin.Tests
{
    /// <summary>
    /// Sets up the shared objects as Program.Main does, in a fresh working folder, and writes the
    /// form files a test loads.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected readonly string Dir;

        protected ProgramTest()
        {
            Dir = Path.Combine(Path.GetTempPath(), "xmlwin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Program.AppDir = Dir + Path.DirectorySeparatorChar;
            Program.DefLog = new Logger();
            Program.DefRunner = new Runner();
            Program.DefRunner.SetVar("ApVer", Program.AppVer);
            Program.DefImageBuffer = new ImageBuffer();
        }

        protected string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary> Loads a form file as OpenXml does, without showing it. </summary>
        protected XmlForm Load(string xml)
        {
            XmlForm form = new XmlForm();
            Assert.True(form.LoadXml(Write("t.form.xml", xml)), form.Error);
            return form;
        }

        /// <summary> Runs a script on the form and returns the variable it set. </summary>
        protected object Run(XmlForm form, string script, string variable)
        {
            Program.DefRunner.Execute(script, form);
            Assert.Equal("", Program.DefRunner.Error);
            return Program.DefRunner.GetVar(variable);
        }

        /// <summary> Opens a form file in the main window by the address the File button makes. </summary>
        protected XmlForm Open(string name, string xml)
        {
            XmlForm form = Program.frmMain.OpenXml("file:///" + Write(name, xml));
            Assert.NotNull(form);
            return form;
        }

        /// <summary> Calls a handler or method that the program does not make public. </summary>
        protected static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, args);
        }

        private HttpListener http;
        /// <summary> Requests that Serve has answered or is answering. </summary>
        protected int Requests;

        /// <summary>
        /// Serves the folder's files over http on this machine, each after the given delay, and
        /// returns the address without "http://", as typed in the address bar.
        /// </summary>
        protected string Serve(int delay)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            http = new HttpListener();
            http.Prefixes.Add("http://" + host);
            http.Start();
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    Requests++;
                    Thread.Sleep(delay);
                    byte[] body = File.ReadAllBytes(Path.Combine(Dir, ctx.Request.Url.AbsolutePath.TrimStart('/')));
                    try { ctx.Response.OutputStream.Write(body, 0, body.Length); ctx.Response.Close(); } catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return host;
        }

        protected MainForm ShowMain()
        {
            Program.frmMain = new MainForm();
            Program.frmMain.Show();
            return Program.frmMain;
        }

        public void Dispose()
        {
            if (Program.frmMain != null)
            {
                Program.frmMain.Close();
                Program.frmMain.Dispose();
                Program.frmMain = null;
            }
            if (http != null) http.Stop();
            Directory.Delete(Dir, true);
        }
    }
}
