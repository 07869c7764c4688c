// Clicks OK on the integrator's message boxes as PIMS's user would, after writing their caption and text
// (to the log, if one is given) and keeping them. The integrator tests use it too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PimsHost
{
    public sealed class DialogCloser : IDisposable
    {
        /// <summary>
        /// Runs CloseDialogs on thread-pool threads, first after 100 ms and then every 100 ms, so
        /// it never runs on a form's UI thread.
        /// </summary>
        private readonly System.Threading.Timer timer;
        private readonly TextWriter log;
        /// <summary>
        /// Each box is recorded and clicked only once, even if it is still open on a later tick.
        /// </summary>
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly List<string> captions = new List<string>();
        private readonly List<string> texts = new List<string>();

        public DialogCloser(TextWriter log = null)
        {
            this.log = log;
            timer = new System.Threading.Timer(_ => CloseDialogs(), null, 100, 100);
        }

        /// <summary>
        /// Both lists are guarded by the lock on captions, and copies are returned, so callers can
        /// enumerate them while the timer adds entries.
        /// </summary>
        public List<string> Captions { get { lock (captions) return new List<string>(captions); } }
        public List<string> Texts { get { lock (captions) return new List<string>(texts); } }

        private void CloseDialogs()
        {
            Form[] forms;
            try
            {
                // OpenForms can change on the UI thread while it is copied; if the copy throws,
                // this tick is skipped and the next one tries again.
                forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
            }
            catch (Exception)
            {
                return;
            }
            foreach (Form form in forms)
            {
                if (form.IsHandleCreated && form.Visible && form.Modal && seen.Add(form))
                {
                    // Reads the box's text from a private field; a form type without that field is
                    // recorded with an empty text.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    string message = text == null ? "" : (string)text.GetValue(form);
                    lock (captions)
                    {
                        captions.Add(form.Text);
                        texts.Add(message);
                    }
                    if (log != null)
                        log.WriteLine("MessageBox [" + form.Text + "] " + message);
                    // BeginInvoke runs the click on the form's own thread; a form with no accept
                    // button is closed instead.
                    form.BeginInvoke((MethodInvoker)(() =>
                    {
                        if (form.AcceptButton != null)
                            form.AcceptButton.PerformClick();
                        else
                            form.Close();
                    }));
                }
            }
        }

        public void Dispose()
        {
            // Stops further ticks, but a callback that is already running still finishes.
            timer.Dispose();
        }
    }
}
