using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The lookup tests share port 80, and the form tests share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebRequestDemo.Tests
{
    /// <summary>
    /// Drives Form1 as its user does: a shown form, its controls clicked, its message loop pumped.
    /// </summary>
    static class Ui
    {
        public static Form1 ShowForm()
        {
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>A private field of owner or of one of its base classes.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
        }

        /// <summary>Raises the Click event, as a mouse click on a label does.</summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Starts a program built beside the tests under mono, as its user starts it.</summary>
        public static Process Mono(string exe, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }
    }
}
