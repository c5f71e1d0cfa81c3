using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DoorbellLabelPrinter.Controls;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DoorbellLabelPrinter.Tests
{
    /// <summary>
    /// Drives Form1 as a user does: controls found by caption, the canvas through its mouse
    /// handlers, modal dialogs answered from a WinForms Timer.
    /// </summary>
    static class Ui
    {
        public static Form1 Open()
        {
            var form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls) { yield return c; foreach (var d in All(c)) yield return d; }
        }

        public static T Find<T>(Control root, string text) where T : Control => All(root).OfType<T>().First(c => c.Text == text);
        public static InteractiveCanvas Canvas(Form root) => All(root).OfType<InteractiveCanvas>().Single();
        public static void Click(Control root, string caption) { Find<Button>(root, caption).PerformClick(); Application.DoEvents(); }

        public static void Mode(Form root, int index) => All(root).OfType<DarkComboBox>().First().SelectedIndex = index;

        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>
        /// The canvas pixel of a sheet point given in millimetres.
        /// </summary>
        public static Point At(InteractiveCanvas canvas, float xMm, float yMm)
        {
            var vt = (ValueTuple<float, float, float>)Call(canvas, "GetViewportTransform");
            return new Point((int)Math.Round(vt.Item2 + xMm * vt.Item1), (int)Math.Round(vt.Item3 + yMm * vt.Item1));
        }

        public static void Mouse(InteractiveCanvas canvas, string handler, Point p, int clicks = 1) =>
            Call(canvas, handler, new MouseEventArgs(MouseButtons.Left, clicks, p.X, p.Y, 0));

        public static void Press(InteractiveCanvas canvas, Point p) { Mouse(canvas, "OnMouseDown", p); Mouse(canvas, "OnMouseUp", p); }

        public static void Drag(InteractiveCanvas canvas, Point from, Point to)
        {
            Mouse(canvas, "OnMouseDown", from);
            Mouse(canvas, "OnMouseMove", to);
            Mouse(canvas, "OnMouseUp", to);
            Application.DoEvents();
        }

        /// <summary>
        /// Double-clicks a point, types the text into the editor and presses Enter.
        /// </summary>
        public static void Edit(InteractiveCanvas canvas, Point p, string text)
        {
            Mouse(canvas, "OnMouseDown", p);
            Mouse(canvas, "OnMouseDoubleClick", p, 2);
            Application.DoEvents();
            var editor = All(canvas).OfType<TextBox>().Single();
            Assert.True(editor.Visible);
            editor.Text = text;
            Call(editor, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action that opens modal dialogs; each dialog in turn is handed to the next
        /// answer. Returns each dialog's message (a MessageBox's text, else its caption).
        /// </summary>
        public static List<string> Modal(Form main, Action action, params Action<Form>[] answers)
        {
            var seen = new List<string>();
            Form last = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != main && f != last && f.Visible);
                if (dialog == null) return;
                last = dialog;
                seen.Add(dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as string ?? dialog.Text);
                (seen.Count <= answers.Length ? answers[seen.Count - 1] : Ok)(dialog);
            };
            timer.Start();
            try { action(); Application.DoEvents(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        /// <summary>
        /// Real keys and mouse through the X server, for what reads the keyboard state.
        /// </summary>
        public static void X(string args)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", args) { UseShellExecute = false })) p.WaitForExit();
            for (var end = DateTime.Now.AddMilliseconds(200); DateTime.Now < end; System.Threading.Thread.Sleep(10)) Application.DoEvents();
        }

        /// <summary>
        /// Answers a file dialog: types the path and presses Save or Open.
        /// </summary>
        public static Action<Form> File(string path) => dialog =>
        {
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        };

        public static void Ok(Form dialog) => All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();
    }
}
