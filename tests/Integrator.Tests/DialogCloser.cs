using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Integrator.Tests
{
    // Answers the integrator's WinForms message boxes as a user would (clicks OK) and keeps what they said.
    public sealed class DialogCloser : IDisposable
    {
        private readonly System.Threading.Timer timer;
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly List<string> captions = new List<string>();
        private readonly List<string> texts = new List<string>();

        public DialogCloser()
        {
            timer = new System.Threading.Timer(_ => CloseDialogs(), null, 100, 100);
        }

        public List<string> Captions { get { lock (captions) return new List<string>(captions); } }
        public List<string> Texts { get { lock (captions) return new List<string>(texts); } }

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
                    lock (captions)
                    {
                        captions.Add(form.Text);
                        texts.Add(text == null ? "" : (string)text.GetValue(form));
                    }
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
