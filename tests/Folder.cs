using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace tests
{
    /// <summary>
    /// A fresh working folder laid out like the run folder, and ways to drive the forms in it.
    /// </summary>
    static class Folder
    {
        public const string Site = "http://127.0.0.1:8765/";

        public static void Enter(params string[] config)
        {
            string dir = Path.Combine(Path.GetTempPath(), "lannobex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "languages"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "en.lng"), Path.Combine(dir, "languages", "en.lng"));
            File.WriteAllLines(Path.Combine(dir, "config.cnf"), new[] { "LANGUAGE='EN'", "DEVICE='LANNOBEX'", "PIN='1234'" }.Concat(config));
            Directory.SetCurrentDirectory(dir);
        }

        /// <summary>
        /// Runs action while every modal window that opens is closed again.
        /// </summary>
        public static void ClosingDialogs(Action action)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.Close(); };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
