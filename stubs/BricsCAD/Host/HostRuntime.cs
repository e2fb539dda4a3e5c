// Stand-in for the BricsCAD program (host logic inside the BricsCAD API stand-in): the command line's input and
// output, typed-text queues and the host's bookkeeping. Stand-in only; BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.Windows;
using Teigha.Geometry;

namespace Bricscad.Host
{
    /// <summary>A source of typed lines (stand-in internal).</summary>
    internal interface IInputSource
    {
        /// <summary>Waits up to <paramref name="timeoutMs"/> for a line: true with the line, or false (check <see cref="Ended"/>).</summary>
        bool TryRead(int timeoutMs, out string line);

        /// <summary>No more lines will come.</summary>
        bool Ended { get; }
    }

    /// <summary>Lines given up front (HostSession.Run).</summary>
    internal sealed class QueueInput : IInputSource
    {
        private readonly Queue<string> lines;
        internal QueueInput(IEnumerable<string> lines) { this.lines = new Queue<string>(lines); }
        public bool TryRead(int timeoutMs, out string line)
        {
            if (lines.Count > 0) { line = lines.Dequeue(); return true; }
            line = null;
            return false;
        }
        public bool Ended => lines.Count == 0;
    }

    /// <summary>Lines read from a TextReader on a background thread, so the UI thread keeps pumping messages.</summary>
    internal sealed class ReaderInput : IInputSource
    {
        private readonly System.Collections.Concurrent.BlockingCollection<string> lines = new System.Collections.Concurrent.BlockingCollection<string>();

        internal ReaderInput(TextReader reader)
        {
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    string l;
                    while ((l = reader.ReadLine()) != null) lines.Add(l);
                }
                catch (System.Exception) { }
                finally { lines.CompleteAdding(); }
            })
            { IsBackground = true, Name = "stdin reader" };
            thread.Start();
        }

        public bool TryRead(int timeoutMs, out string line)
        {
            try { return lines.TryTake(out line, timeoutMs); }
            catch (InvalidOperationException) { line = null; return false; }
        }

        public bool Ended => lines.IsCompleted;
    }

    /// <summary>The view of a document (stand-in internal).</summary>
    internal sealed class HostView
    {
        internal Point2d Center = new Point2d(0, 0);
        internal double Height = 200.0;
        internal double Width = 200.0 * 16.0 / 9.0;
        internal Point3d Target = Point3d.Origin;
        internal Vector3d Direction = new Vector3d(0, 0, 1);
        internal double Twist;
    }

    /// <summary>The command line's state: output, input, typed-text queues (stand-in internal).</summary>
    internal static class HostRuntime
    {
        private static TextWriter output;
        private static bool atLineStart = true;
        private static bool pendingNewline;
        private static bool swallowNewline;
        private static IInputSource input;
        private static readonly List<string> typedAhead = new List<string>();
        private static readonly List<string> afterCommand = new List<string>();
        private static string partialTyped = "";
        private static int waitingDepth;
        private static readonly List<PaletteSet> paletteSets = new List<PaletteSet>();

        /// <summary>Where text goes (the console by default).</summary>
        internal static TextWriter Output
        {
            get => output ?? Console.Out;
            set => output = value;
        }

        /// <summary>Where typed lines come from (null: none, every prompt is cancelled).</summary>
        internal static IInputSource Input
        {
            get => input;
            set => input = value;
        }

        /// <summary>Whether answered lines are written to the output (true unless a terminal echoes them).</summary>
        internal static bool Echo { get; set; } = true;

        /// <summary>Depth of running commands.</summary>
        internal static int CommandDepth { get; set; }

        /// <summary>Whether SetImpliedSelection ran during the current command.</summary>
        internal static bool ImpliedSetDuringCommand { get; set; }

        internal static IList<PaletteSet> PaletteSets => paletteSets;

        internal static void RegisterPaletteSet(PaletteSet set) { if (!paletteSets.Contains(set)) paletteSets.Add(set); }

        internal static void UnregisterPaletteSet(PaletteSet set) => paletteSets.Remove(set);

        /// <summary>
        /// Writes text as is ("\n" starts a new line). The line break ending an answered line is held back, so
        /// a message starting with "\n" (the CAD's habit) goes on the next line without leaving a blank one.
        /// </summary>
        internal static void WriteMessage(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            text = text.Replace("\r\n", "\n");
            if (pendingNewline)
            {
                pendingNewline = false;
                if (!text.StartsWith("\n")) text = "\n" + text;
            }
            else if (swallowNewline)
            {
                swallowNewline = false;
                if (text.StartsWith("\n")) text = text.Substring(1);
                if (text.Length == 0) return;
            }
            Output.Write(text);
            Output.Flush();
            atLineStart = text.EndsWith("\n");
        }

        /// <summary>Starts a fresh output (a new writer): at the start of a line, nothing held back.</summary>
        internal static void ResetLine()
        {
            atLineStart = true;
            pendingNewline = false;
            swallowNewline = false;
        }

        /// <summary>Ends the current line unless already at the start of one.</summary>
        internal static void EnsureLineStart()
        {
            if (pendingNewline) { pendingNewline = false; Output.Write("\n"); Output.Flush(); atLineStart = true; }
            else if (!atLineStart) WriteMessage("\n");
        }

        /// <summary>Shows a prompt on a new line, ending in ": ", and returns the answering line (null at end of input,
        /// or once <paramref name="giveUp"/> is true).</summary>
        internal static string Prompt(string message, Func<bool> giveUp = null)
        {
            var text = (message ?? "").Replace("\r\n", "\n").Trim('\n').TrimEnd();
            EnsureLineStart();
            WriteMessage(text.Length == 0 ? "" : text.EndsWith(":") ? text + " " : text + ": ");
            var line = ReadLine(giveUp);
            AnswerShown(line);
            // Input ended, or the wait was given up: the prompt is cancelled, as Esc does.
            if (line == null) WriteMessage("*Cancel*");
            return line;
        }

        /// <summary>Shows the answered line (echoed unless a terminal shows it); the line break is held back.</summary>
        internal static void AnswerShown(string line)
        {
            if (line != null && Echo)
            {
                if (swallowNewline) swallowNewline = false;
                Output.Write(line);
                Output.Flush();
                pendingNewline = true;
                atLineStart = false;
            }
            else if (line != null)
            {
                // The terminal has already moved to the next line.
                atLineStart = true;
                swallowNewline = true;
            }
        }

        /// <summary>Whether a line is waiting without blocking (typed-ahead text or queued input).</summary>
        internal static bool HasTypedAhead => typedAhead.Count > 0;

        /// <summary>The next typed line; waits (keeping Windows Forms messages pumped) until one comes. Null at end of
        /// input, or once <paramref name="giveUp"/> is true.</summary>
        internal static string ReadLine(Func<bool> giveUp = null)
        {
            waitingDepth++;
            try
            {
                while (true)
                {
                    if (giveUp != null && giveUp()) return null;
                    if (typedAhead.Count > 0)
                    {
                        var l = typedAhead[0];
                        typedAhead.RemoveAt(0);
                        return l;
                    }
                    if (input == null) return null;
                    if (input.TryRead(15, out var line))
                    {
                        line = (line ?? "").TrimEnd('\r');
                        if (partialTyped.Length > 0) { line = partialTyped + line; partialTyped = ""; }
                        return line;
                    }
                    if (input.Ended)
                    {
                        if (typedAhead.Count > 0) continue;
                        return null;
                    }
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            finally { waitingDepth--; }
        }

        /// <summary>
        /// Text sent with SendStringToExecute, split into typed lines at spaces and newlines. While input is
        /// awaited (a prompt, or the command prompt) or no command runs, it is typed now; from a running
        /// command it is typed after the command ends.
        /// </summary>
        internal static void SendString(Document document, string text)
        {
            var lines = new List<string>();
            var current = partialTyped;
            partialTyped = "";
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') continue;
                if (c == ' ' || c == '\n' || c == '\r')
                {
                    lines.Add(current);
                    current = "";
                }
                else current += c;
            }
            if (waitingDepth > 0 || CommandDepth == 0)
            {
                typedAhead.AddRange(lines);
                partialTyped = current;
            }
            else
            {
                if (current.Length > 0) lines.Add(current);
                afterCommand.AddRange(lines);
            }
        }

        /// <summary>Moves text sent during a command to the typed-ahead queue (the command has ended).</summary>
        internal static void CommandEnded()
        {
            typedAhead.AddRange(afterCommand);
            afterCommand.Clear();
        }

        /// <summary>Drops pending typed text (a new session or test).</summary>
        internal static void ClearQueues()
        {
            typedAhead.Clear();
            afterCommand.Clear();
            partialTyped = "";
        }

        internal static void ImpliedSelectionSet(Document document)
        {
            if (CommandDepth > 0) ImpliedSetDuringCommand = true;
            document.RaiseImpliedSelectionChanged();
        }
    }

    /// <summary>
    /// On the console, a modal window (a form, an alert, a message box) is a prompt: its title and message, then
    /// its buttons. The next typed line answers it: the text of a button presses that button, an empty line the
    /// window's accept button, anything else (or the end of input) closes it (stand-in internal).
    /// </summary>
    internal static class TypedDialogs
    {
        private static readonly HashSet<System.Windows.Forms.Form> answering = new HashSet<System.Windows.Forms.Form>();

        internal static void Start()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()
                    .LastOrDefault(f => f.Modal && f.Visible && !answering.Contains(f));
                // Answered from the message loop, not the tick: a window that the answer opens gets a tick of its own.
                if (form != null && answering.Add(form)) form.BeginInvoke(new Action(() => Answer(form)));
            };
            timer.Start();
        }

        private static void Answer(System.Windows.Forms.Form form)
        {
            try
            {
                var buttons = Buttons(form).Where(b => b.Visible && b.Enabled).ToList();
                var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form);
                // A window closed by the mouse stops the wait.
                var line = HostRuntime.Prompt(form.Text + (text == null ? "" : ": " + text) + " [" + string.Join("/", buttons.Select(Name)) + "]", () => !form.Visible);
                if (!form.Visible) return;
                var pressed = line == null ? null
                    : line.Length == 0 ? form.AcceptButton as System.Windows.Forms.Button
                    : buttons.FirstOrDefault(b => string.Equals(Name(b), line.Trim(), StringComparison.OrdinalIgnoreCase));
                if (pressed != null) pressed.PerformClick();
                else form.Close();
            }
            finally { answering.Remove(form); }
        }

        private static string Name(System.Windows.Forms.Button button) => button.Text.Replace("&", "").Trim();

        private static IEnumerable<System.Windows.Forms.Button> Buttons(System.Windows.Forms.Control control) =>
            control.Controls.Cast<System.Windows.Forms.Control>()
                .SelectMany(c => c is System.Windows.Forms.Button b ? new[] { b } : Buttons(c));
    }

    /// <summary>Shows modal windows, handing each to HostSession.ModalDialogHandler when one is set (stand-in internal).</summary>
    internal static class DialogWatch
    {
        internal static T Run<T>(Func<T> show)
        {
            var handler = HostSession.ModalDialogHandler;
            if (handler == null) return show();
            var seen = new HashSet<System.Windows.Forms.Form>(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>());
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                {
                    if (seen.Contains(f) || !f.Visible) continue;
                    seen.Add(f);
                    handler(f);
                }
            };
            timer.Start();
            try { return show(); }
            finally { timer.Stop(); timer.Dispose(); }
        }
    }
}
