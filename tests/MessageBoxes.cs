using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Vantage.Tests
{
    /// <summary>
    /// Answers the message boxes that a job shows, as a user would, and keeps their texts (Mono's
    /// message box is a form of its own, run modally on the same thread).
    /// </summary>
    public static class MessageBoxes
    {
        static readonly FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Runs job while a timer answers its message boxes; any other open form is handed to otherForm.</summary>
        public static List<string> Answer(Action job, DialogResult answer = DialogResult.OK, Action<Form> otherForm = null)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().DeclaringType != typeof(MessageBox)) { otherForm?.Invoke(form); continue; }
                    texts.Add((string)text.GetValue(form));
                    form.DialogResult = answer;
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        /// <summary>Answers the next modal dialog of type T (a message box when T is Form) as the user would.</summary>
        public static void WhenShown<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Modal && (typeof(T) != typeof(Form) || f.GetType().DeclaringType == typeof(MessageBox)));
                if (form == null) return;
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }
    }
}
