// Clicks OK on the integrator's message boxes as PIMS's user would, after writing their caption and text.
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
        private readonly System.Threading.Timer timer;
        private readonly TextWriter log;
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public DialogCloser(TextWriter log)
        {
            this.log = log;
            timer = new System.Threading.Timer(_ => CloseDialogs(), null, 200, 200);
        }

        private void CloseDialogs()
        {
            Form[] forms;
            try
            {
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
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    log.WriteLine("MessageBox [" + form.Text + "] " + (text == null ? "" : text.GetValue(form)));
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
            timer.Dispose();
        }
    }
}
