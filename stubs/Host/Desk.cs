// Stand-in of the person at the CAD program's desk: reads the message box that the plug-in shows
// and closes it, as pressing OK would. It reads the box's text from Mono's Windows Forms.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Host
{
    public static class Desk
    {
        /// <summary>
        /// Runs show on this thread; the first message box it opens is read and closed, and its
        /// text comes back.
        /// </summary>
        public static string ReadMessageBox(Action show)
        {
            string text = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (field == null)
                            continue;
                        text = (string)field.GetValue(form);
                        timer.Stop();
                        form.Close();
                    }
                };
                timer.Start();
                show();
            }
            return text;
        }
    }
}
