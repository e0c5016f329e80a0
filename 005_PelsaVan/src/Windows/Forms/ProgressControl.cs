/*
 * Tracks nested progress as a chain of controls. The top level holds the ProgressForm and a lock,
 * and each SubProgress call adds a child one level deeper that shares the same top. Totals convert
 * a child's steps into the parent's units. Setting Step or a description calls the top's Update,
 * which throws OperationCanceledException once no form is held, so a worker stops at its next
 * report. Completing a child adds its reserved span to the parent, and ProgressControlNull stands
 * in as a control that does nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
	internal class ProgressControl : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IProgressControl
	{
		private ProgressControlTopLevel _owner_top;
		private ProgressControl _owner;
		private ProgressControl _sub;

		protected ProgressControl()
		{
			// This constructor makes the instance its own top at depth 0, and the cast requires
			// that instance to be a ProgressControlTopLevel.
			_index = 0;

			_owner = null;
			_owner_top = (ProgressControlTopLevel)this;
		}
		private ProgressControl(ProgressControl owner)
		{
			_index = owner._index + 1;

			_owner = owner;
			_owner_top = owner._owner_top;
		}

		public IEnumerable<ProgressControl> UpdateList {
			get {
				ProgressControl prog = this;

				// The walk goes down the chain and stops after a control whose span is negative,
				// meaning it has never requested a child or its child has completed.
				while (prog != null) {
					yield return prog;

					if (prog._sub_step_length < 0) {
						break;
					}

					prog = prog._sub;
				}
			}
		}

		private int _step;
		private readonly int _index;

		public int Index {
			get { return _index; }
		}

		private DateTime _start_time = DateTime.Now;
		public System.DateTime StartTime {
			get { return _start_time; }
		}

		public int TotalStep {
			get {
				if (_sub == null) {
					return _step;
				}
				else {
					// With parent step 10, span 20, child total length 100 and child total 50, the
					// result is 50 + 10*100/20 = 100. Math.Abs keeps a completed, negated span
					// usable here, and the division is integer division.
					var a = _sub.TotalStep + _step * _sub.TotalStepLength / Math.Abs(_sub_step_length);
					return a;
				}
			}
		}
		public int TotalStepLength {
			get {
				if (_sub == null) {
					return _step_length;
				}
				else {
					// For example, a parent length of 100 with span 20 and child length 100 gives
					// 100*100/20 = 500 units.
					var a = _step_length * _sub.TotalStepLength / Math.Abs(_sub_step_length);
					return a;
				}
			}
		}
		public int PhaseStep {
			get {
				if (_sub == null) {
					return _step;
				}
				else {
					// The child's fraction is scaled into the span: 10 + 20*50/100 gives 20.
					var a = _step + Math.Abs(_sub_step_length) * _sub.Step / _sub.StepLength;
					return a;
				}
			}
		}

		private string _name = "";
		public string Name {
			get { return _name; }
		}

		private string _description_main = "";
		public string DescriptionMain {
			get { return _description_main; }
			set {
				_description_main = value ?? "";
				_owner_top.Update();
			}
		}

		private string _description_sub = "";
		public string DescriptionSub {
			get { return _description_sub; }
			set {
				_description_sub = value ?? "";
				_owner_top.Update();
			}
		}

		public int Step {
			get { return _step; }
			set {
				_step = value.LimitMin(0);
				_owner_top.Update();
			}
		}

		private int _step_length = 100;
		public int StepLength {
			get { return _step_length; }
			set {
				_step_length = value.LimitMin(0);
			}
		}

		private int _sub_step_length = -1;
		public IProgressControl SubProgress(int subStepLength)
		{
			if (_sub == null) {
				// An existing child is reused, so it keeps its own step and length.
				_sub = new ProgressControl(this);
			}

			_sub_step_length = subStepLength.LimitMin(1);
			return _sub;
		}

		public virtual void Start(string name)
		{
			_name = name ?? "";
			// Start resets the state without calling Update, so it never raises a cancellation.
			_step = 0;
			_description_main = "";
			_description_sub = "";

			_start_time = DateTime.Now;
		}
		public virtual void Complete(string description)
		{
			_description_main = description ?? "";
			_description_sub = "Complete";

			if (_owner != null) {
				_owner.CompleteSub();
			}
		}
		private void CompleteSub()
		{
			lock (_owner_top._sync) {
				// Under the lock, the span is added to the parent's step and then negated. A
				// second completion therefore adds nothing, and a later SubProgress makes the span
				// positive again.
				if (_sub_step_length > 0) {
					_sub._step = 0;
					_step += _sub_step_length;
					_sub_step_length = -_sub_step_length;
				}
			}
		}

		public override string ToString()
		{
			return _step + "/" + _step_length;
		}
	}


	// Level == 0
	internal class ProgressControlTopLevel : ProgressControl
	{
		public ProgressControlTopLevel(IWin32Window owner, bool random, Rectangle? bounds)
		{
			_form_owner = owner;
			_form_random = random;
			_form_bounds = bounds;
		}

		private ProgressForm _form;
		private readonly IWin32Window _form_owner;
		private readonly Rectangle? _form_bounds;
		private readonly bool _form_random;

		internal readonly object _sync = new object();

		private int
			_display_interval = 500,
			_complete_close_interval = 5000;

		public int DisplayInterval {
			get { return _display_interval; }
			set { _display_interval = value; }
		}
		public int CompleteCloseInterval {
			get { return _complete_close_interval; }
			set {
				lock (_sync) {
					_complete_close_interval = value;
				}
			}
		}

		public void Cancel()
		{
			// Cancel stops the form and then drops the reference whatever the interval is, so the
			// next Update throws.
			Stop();

			lock (_sync) {
				_form = null;
			}
		}
		private void Stop()
		{
			ProgressForm form;
			int interval;
			lock (_sync) {
				form = _form;
				interval = _complete_close_interval;

				// The form reference is released only when the close interval is non-negative, and
				// the form itself is called outside the lock.
				if (form != null && interval >= 0) {
					_form = null;
				}
			}

			if (form != null) {
				form.Stop();

				if (interval >= 0) {
					form.TimerClose(interval);
				}
			}
		}

		public void Update()
		{
			if (_form == null) {
				throw new OperationCanceledException(Name + ":" + DescriptionMain);
			}
		}

		public override void Start(string name)
		{
			lock (_sync) {
				if (_form == null) {
					var form = new ProgressForm(this);
					_form = form;
					// The close callback clears _form only when it still holds this same form, so
					// a form created later is not dropped.
					GuiSynchronizer.ShowSync(_form, (_, __) => {
						if (_form == form) {
							_form = null;
						}
					}, _form_owner, _form_random, _form_bounds);
				}
				else {
					_form.Start();
				}
			}

			base.Start(name);
		}
		public override void Complete(string description)
		{
			// The base call runs first, so the final descriptions are set before the form is
			// stopped.
			base.Complete(description);
			Stop();
		}
	}

	internal class ProgressControlNull : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IProgressControl
	{
		private static ProgressControlNull __null = new ProgressControlNull();
		public static IProgressControl Null {
			get { return __null; }
		}

		private ProgressControlNull()
		{
		}
		string IProgressControl.Name {
			get { return null; }
		}
		string IProgressControl.DescriptionMain {
			get { return null; }
			set { }
		}
		string IProgressControl.DescriptionSub {
			get { return null; }
			set { }
		}
		int IProgressControl.Step {
			get { return 0; }
			set { }
		}
		int IProgressControl.StepLength {
			get { return 0; }
			set { }
		}
		IProgressControl IProgressControl.SubProgress(int subStepLength)
		{
			// Returning itself keeps every nested call a no-op.
			return this;
		}
		void IProgressControl.Start(string name) { }
		void IProgressControl.Complete(string description) { }

		public override string ToString()
		{
			return "Null";
		}
	}
}
