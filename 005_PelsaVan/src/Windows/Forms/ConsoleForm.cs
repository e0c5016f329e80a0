/*
 * Hosts a text console inside a window. Writes append to an in-memory buffer, and a line read
 * shows a prompt and waits until the user types a line break into the text box. The buffer is the
 * source of truth: the text box is rebuilt from ConsoleText on the UI thread through the
 * throttling _sync delegate. User edits come back through TextChanged into the ConsoleText setter,
 * which keeps only what follows the last prompt. Once the window is closed, writes and reads pass
 * to the fallback writer and reader given to the constructor.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    internal class ConsoleForm : FormCore
    {
        #region Data

        /// <summary>
        /// Default prompt, used when the constructor gets a null or empty one.
        /// </summary>
        internal const string __next_check = "　>";
        /// <summary>
        /// Largest buffer length, also used as the text box's MaxLength: 256 × 1024 × 1024 − 1 =
        /// 268,435,455 characters.
        /// </summary>
        const int __max_length = 1024 * 1024 * 256 - 1;

        ConsoleWriter _writer;
        ConsoleReader _reader;
        /// <summary>
        /// Holds the whole console contents: committed output up to _cash_length, then, while a
        /// line is being read, the prompt plus space followed by _reading_length typed characters.
        /// </summary>
        readonly StringBuilder _builder = new StringBuilder();
        readonly Action _sync;
        /// <summary>
        /// Targets for writes and reads once the form is closed.
        /// </summary>
        readonly TextWriter _swich_writer;
        readonly TextReader _swich_reader;
        readonly string _next_check;
        /// <summary>
        /// Prompt followed by one space; this is what is shown before typed input, and the setter
        /// searches for it first.
        /// </summary>
        readonly string _next_waight;
        /// <summary>
        /// Guards changes of _builder by writes, by input and by handing back the read line.
        /// </summary>
        object _lock_key = new Object();
        /// <summary>
        /// Length of the committed part of _builder; everything past it is the uncommitted prompt
        /// and input, which the next write drops.
        /// </summary>
        int _cash_length;
        int _reading_length;
        /// <summary>
        /// Set while refresh_exe replaces the text box content, so the TextChanged handler ignores
        /// that change instead of parsing it as input.
        /// </summary>
        bool _text_changing;
        bool _closed;

        /// <summary>
        /// True while ConsoleReadLine waits; _read_string receives the completed line from the
        /// setter and is cleared when the read ends.
        /// </summary>
        bool _reading_line;
        string _read_string;

        System.ComponentModel.IContainer components;
        System.Windows.Forms.TextBox _textBox_console;

        #endregion

        #region Constructor & Dispose 

        public ConsoleForm(string nextCheck, TextWriter swichWriter, TextReader swichReader)
        {
            InitializeComponent();

            _textBox_console.MaxLength = __max_length;

            _next_check = nextCheck ?? __next_check;
            if (_next_check.Length == 0)
                _next_check = __next_check;

            _next_waight = _next_check + " ";
            _swich_writer = swichWriter ?? Consoles.Default.Out;
            _swich_reader = swichReader ?? Consoles.Default.In;

            _writer = new ConsoleWriter(this);
            _reader = new ConsoleReader(this);

            // State captured by the refresh delegates: time of the last redraw, latest buffer
            // snapshot, and whether a redraw is still owed.
            DateTime last_refresh = DateTime.Now;
            string new_text = this.ConsoleText;

            bool refresh_need=false;
            // Runs on the UI thread: replaces the box text with the snapshot, moves the caret to
            // the end and scrolls there.
            Action refresh_exe = delegate
            {
                lock (_textBox_console)
                {
                    _text_changing = true;

                    _textBox_console.SuspendLayout();
                    _textBox_console.Text = new_text;
                    _textBox_console.SelectionStart = _textBox_console.TextLength;
                    _textBox_console.ScrollToCaret();
                    _textBox_console.PerformLayout();

                    _text_changing = false;
                }

                last_refresh = DateTime.Now;
            };

            // Deferred redraw run off the UI thread. It waits 100 ms so further writes can merge
            // into one redraw, then redraws only if no other run already has, marshalling onto the
            // UI thread through Invoke.
            Action refresh = delegate
            {
                Thread.Sleep(100);

                lock (refresh_exe)
                {
                    if (!refresh_need)
                        return;

                    refresh_need = false;
                    this.Invoke(refresh_exe);
                }
            };

            // Runs on the UI thread via ConsoleRefresh and takes a snapshot. If the snapshot
            // differs from the box, it redraws at once when more than 0.3 s passed since the last
            // redraw; otherwise it schedules the deferred redraw, which then shows whatever
            // snapshot is latest by the time it runs.
            _sync = delegate
            {
                lock (refresh)
                    new_text = this.ConsoleText;

                if (_textBox_console.Text.Equals(new_text))
                    return;

                refresh_need = true;

                TimeSpan timeSpan = DateTime.Now - last_refresh;
                if (timeSpan.TotalSeconds > 0.3)
                {
                    refresh_exe();
                    return;
                }

                refresh.BeginInvoke(_=>{ }, this);
            };
        }


        #endregion

        #region Property

        public TextWriter Out { get { return _writer; } }
        public TextReader In { get { return _reader; } }

        public string ConsoleText
        {
            // While reading, the prompt is appended first if nothing follows the committed text
            // yet, e.g. right after a write. On any error the buffer is replaced by the error
            // report, which is returned whole.
            get
            {
                try
                {
                    int end = _cash_length;
                    if (_reading_line)
                    {
                        if (_builder.Length == end)
                            _builder.Append(_next_waight);

                        end += _next_waight.Length + _reading_length;
                    }

                    string result = _builder.ToString(0, end);

                    return result;
                }
                catch (Exception e)
                {
                    ConsoleError(e);
                }

                return _builder.ToString();
            }

            set
            {
                // Does nothing unless a read is waiting; text shorter than the committed part is
                // ignored.
                if (!_reading_line || _closed || value == null || value.Length < _cash_length)
                    return;

                lock (_lock_key)
                try
                {
                    // Typed input starts after the last prompt; with no prompt at all nothing is
                    // taken as input.
                    int start = value.LastIndexOf(_next_waight);
                    if (start >= 0)
                        start += _next_waight.Length;
                    else
                    {
                        start = value.LastIndexOf(_next_check);
                        if (start >= 0)
                            start += _next_check.Length;
                        else
                            start = value.Length;
                    }
                    _reading_length = value.Length - start;

                    // Rebuilds the uncommitted tail from scratch, so the prompt appears exactly
                    // once after the committed text.
                    _builder.Remove(_cash_length, _builder.Length - _cash_length);
                    _builder.Append(_next_waight);
                    _builder.Append(value, start, _reading_length);

                    // The first CR or LF in the typed part ends the line. With _cash_length 5 and
                    // a 3-character prompt-plus-space, typing "ab" and Enter gives value length
                    // 12, start 8 and _reading_length 4. The break is at 10, so _read_string is
                    // "ab", "\r\n" is appended and _cash_length becomes 12.
                    int enter_index = -1;
                    for (int i = _cash_length + _next_waight.Length; i < _builder.Length; i++)
                        if (_builder[i] == '\r' || _builder[i] == '\n')
                        {
                            enter_index = i;
                            break;
                        }

                    if (enter_index >= 0)
                    {
                        _builder.Remove(enter_index, _builder.Length - enter_index);

                        start = _cash_length + _next_waight.Length;
                        _read_string = _builder.ToString(start, _builder.Length - start);

                        // Committing the line with its line break makes it part of the output, so
                        // later writes no longer remove it.
                        _builder.Append("\r\n");

                        _cash_length = _builder.Length;
                        _reading_length = 0;
                    }
                }
                catch (Exception e)
                {
                    ConsoleError(e);
                }
            }
        }

        public System.Drawing.Color ConsoleForeColor
        {
            get { return _textBox_console.ForeColor; }
            set { _textBox_console.ForeColor = value; }
        }
        public System.Drawing.Color ConsoleBackColor
        {
            get { return _textBox_console.BackColor; }
            set { _textBox_console.BackColor = value; }
        }
        public System.Drawing.Font ConsoleFont
        {
            get { return _textBox_console.Font; }
            set { _textBox_console.Font = value; }
        }

        #endregion

        #region operation

        /// <summary>
        /// Reports the exception through Checker.Inform, then replaces the whole buffer with the
        /// stack trace and message and commits it, dropping earlier output and typed input.
        /// </summary>
        void ConsoleError(Exception e)
        {
            Checker.Inform(e, null);

            _builder.Clear();
            _builder.Append(e.StackTrace + "\r\nError : " + e.Message);
            _cash_length = _builder.Length;

            _reading_length = 0;
        }

        /// <summary>
        /// Redraws only while the form is visible; Invoke runs _sync on the UI thread and blocks
        /// the caller until it finishes.
        /// </summary>
        void ConsoleRefresh()
        {
            if (this.Visible)
                this.Invoke(_sync);
        }

        internal void ConsoleWrite(string text)
        {
            // Null text appends nothing and only triggers a redraw.
            if (_closed)
            {
                _swich_writer.Write(text);
                return;
            }

            if (text != null)
                lock (_lock_key)
                    try
                    {
                        text = text.Replace('\0', ' ');
                        // Uncommitted prompt and typed input are removed first, so output follows
                        // committed text; the getter re-adds the prompt if a read is still
                        // waiting.
                        _builder.Remove(_cash_length, _builder.Length - _cash_length);
                        _reading_length = 0;
                        _builder.Append(text);

                        // Past the limit the buffer restarts with just this text.
                        if (_builder.Length > __max_length)
                        {
                            _builder.Clear();
                            _builder.Append(text);
                        }

                        _cash_length = _builder.Length;
                    }
                    catch (Exception e)
                    {
                        ConsoleError(e);
                    }

            ConsoleRefresh();
        }

        /// <summary>
        /// Polls every waitTimeMs (at least 50) until the setter stores a line. Input only arrives
        /// through the text box's TextChanged handler, so this has to be called off the UI thread.
        /// If the form closes while waiting, the literal "Console is closed" is returned.
        /// </summary>
        internal string ConsoleReadLine(int waitTimeMs = 300)
        {
            if (_closed)
                return _swich_reader.ReadLine();

            if (waitTimeMs < 50)
                waitTimeMs = 50;

            // Setting the flag before the redraw makes the prompt appear.
            _reading_line = true;
            ConsoleRefresh();

            try
            {
                while (true)
                {
                    if (_reading_line && _read_string != null)
                        lock (_lock_key)
                            return _read_string;

                    if (_closed)
                        return "Console is closed";

                    Thread.Sleep(waitTimeMs);
                }
            }
            finally
            {
                // Resets for the next read and redraws so the display matches the committed
                // buffer.
                _read_string = null;
                _reading_line = false;
                ConsoleRefresh();
            }
        }

        #endregion

        #region Window event

        /// <summary>
        /// Ignores redraws made by refresh_exe. A user edit goes to the setter, then the box is
        /// rebuilt from the buffer, which undoes edits outside the input after the last prompt and
        /// any typing while no read waits.
        /// </summary>
        private void _textBox_console_TextChanged(object sender, EventArgs e)
        {
            lock (_textBox_console)
                if (_text_changing)
                    return;

            ConsoleText = _textBox_console.Text;
            ConsoleRefresh();
        }

        protected override void OnClosed(EventArgs e)
        {
            // From here on, writes and reads use the fallback streams, and a waiting
            // ConsoleReadLine returns.
            _closed = true;

            base.OnClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            _writer.Dispose();
            _reader.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._textBox_console = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this._textBox_console.BackColor = System.Drawing.Color.Black;
            this._textBox_console.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textBox_console.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox_console.ForeColor = System.Drawing.Color.White;
            this._textBox_console.Location = new System.Drawing.Point(0, 0);
            this._textBox_console.Margin = new System.Windows.Forms.Padding(0);
            this._textBox_console.Multiline = true;
            this._textBox_console.Name = "_textBox_console";
            this._textBox_console.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._textBox_console.Size = new System.Drawing.Size(384, 362);
            this._textBox_console.TabIndex = 0;
            this._textBox_console.WordWrap = false;

            this._textBox_console.TextChanged += new System.EventHandler(this._textBox_console_TextChanged);

            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(384, 362);
            this.Controls.Add(this._textBox_console);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "ConsoleForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Sub class

        /// <summary>
        /// Routes written strings and WriteLine() into ConsoleWrite.
        /// </summary>
        sealed class ConsoleWriter : TextWriterComposite<TextWriter>
        {
            ConsoleForm _owner;

            public ConsoleWriter(ConsoleForm owner) : base(TextWriters.Null) { _owner = owner; }

            public override void Write(string value) { _owner.ConsoleWrite(value); }
            public override void WriteLine() { Write(NewLine); }
        }

        sealed class ConsoleReader : TextReader
        {
            ConsoleForm _owner;

            public ConsoleReader(ConsoleForm owner) { _owner = owner; }

            /// <summary>
            /// Reads one line with a chosen poll interval; ReadLine() uses 300 ms.
            /// </summary>
            public string ReadLine(int waightTimeMs)
            {
                string result = _owner.ConsoleReadLine(waightTimeMs);

                return result;
            }

            public override string ReadLine() { return _owner.ConsoleReadLine(300); }
        }

        #endregion
    }
}
