using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NorviVo.Tests
{
    /// <summary>
    /// Starts a program on a UI thread and plays a user's part in it: each step waits until a form
    /// of its type is the one on top, then acts on it (an action that opens a modal dialog returns
    /// when a later step closes that dialog). A failed step or the time limit closes all forms.
    /// </summary>
    internal sealed class DialogScript
    {
        private readonly List<KeyValuePair<Type, Action<Form>>> steps = new List<KeyValuePair<Type, Action<Form>>>();
        private readonly List<Exception> errors = new List<Exception>();
        private int stepsDone;

        public DialogScript On<T>(Action<T> act) where T : Form
        {
            this.steps.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), form => act((T)form)));
            return this;
        }

        /// <summary>
        /// A message box (on Mono a form of its own type): act gets its text, then the box closes
        /// with answer.
        /// </summary>
        public DialogScript OnMessage(Action<string> act, DialogResult answer = DialogResult.OK)
        {
            this.steps.Add(new KeyValuePair<Type, Action<Form>>(typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic), form =>
            {
                act(Field<string>(form, "msgbox_text"));
                form.DialogResult = answer;
            }));
            return this;
        }

        public void Run(Action start, TimeSpan timeLimit)
        {
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                Stopwatch watch = Stopwatch.StartNew();
                timer.Tick += (sender, e) => this.Tick(timer, watch, timeLimit);
                timer.Start();
                try
                {
                    start();
                }
                catch (Exception ex)
                {
                    this.errors.Add(ex);
                }

                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (this.errors.Count > 0)
            {
                throw new AggregateException(this.errors);
            }

            if (this.stepsDone < this.steps.Count)
            {
                throw new Exception(string.Format("Only {0} of {1} steps were reached.", this.stepsDone, this.steps.Count));
            }
        }

        private void Tick(System.Windows.Forms.Timer timer, Stopwatch watch, TimeSpan timeLimit)
        {
            if (watch.Elapsed > timeLimit)
            {
                timer.Stop();
                this.errors.Add(new TimeoutException(string.Format("Step {0} ({1}) not reached.", this.stepsDone + 1, this.steps[Math.Min(this.stepsDone, this.steps.Count - 1)].Key.Name)));
                CloseAll();
                return;
            }

            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (this.stepsDone >= this.steps.Count || top == null || top.GetType() != this.steps[this.stepsDone].Key)
            {
                return;
            }

            // Run after this tick: Mono's timer does not tick while its handler runs, and the step
            // may open a modal dialog that later steps act on.
            Action<Form> act = this.steps[this.stepsDone++].Value;
            top.BeginInvoke((Action)(() =>
            {
                try
                {
                    act(top);
                }
                catch (Exception ex)
                {
                    timer.Stop();
                    this.errors.Add(ex);
                    CloseAll();
                }
            }));
        }

        private static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToArray())
            {
                form.Close();
            }
        }

        /// <summary>
        /// Clicks a button of form as soon as it can be clicked: Mono enables the owner of a modal
        /// dialog only a moment after the dialog has closed.
        /// </summary>
        public static void Click(Form form, string name)
        {
            Button button = Field<Button>(form, name);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                if (button.CanSelect)
                {
                    timer.Dispose();
                    form.BeginInvoke((Action)button.PerformClick);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// A control or other field of a form, by its name in the form's code.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
