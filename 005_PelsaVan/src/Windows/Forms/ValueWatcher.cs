/*
 * A watched value that notifies listeners when it changes, with a hook that adjusts each incoming
 * value and a set of bound objects. Setting Value runs ToValid first and then the comparer, and it
 * raises ValueChanged only for a real change. While the handlers run, events are switched off, so
 * any two-way binding that writes the value back does not start a loop. The bound-object set is
 * only bookkeeping. WindowForms uses it to refuse duplicate bindings and to detach closing
 * handlers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Windows.Forms {
    [Serializable]
    public abstract class ValueWatcher : PelsaVanCore.NonElement {
        private bool _event_enable = true;
        internal ValueWatcher() {
        }
        public bool IsEventEnable {
            get { return _event_enable; }
        }
        /// <summary>
        /// Events stay off only while action runs; the finally restores them even if action throws.
        /// </summary>
        public void DoOffEventTask(Action action) {
            Checker.ArgumentNotNull(action);
            try {
                _event_enable = false;
                action();
            } finally {
                _event_enable = true;
            }
        }
        public event Action ValueChanged;
        public void OnValueChanged() {
            var handler = ValueChanged;
            if (handler != null) handler();
        }
        /// <summary>
        /// Not serialized, so after deserialization this is null and is created again on first
        /// Bind.
        /// </summary>
        [NonSerialized]
        private ISet<object> _binding_object;
        public void Bind(object obj) {
            if (_binding_object == null) {
                _binding_object = new System.Collections.Generic.HashSet<object>();
            }
            if (!_binding_object.Contains(obj)) {
                _binding_object.Add(obj);
            }
        }

        public void Unbind(object obj) {

            if (_binding_object != null) {
                _binding_object.Remove(obj);
            }
        }
        public bool IsBinding(object obj) {
            if (_binding_object == null) return false;
            var result = _binding_object.Contains(obj);
            return result;
        }

        /// <summary>
        /// Hands each bound object to disposing and then clears the set, so the same objects can be
        /// bound again afterwards.
        /// </summary>
        public void UnbindAll(Action<object> disposing) {
            Checker.ArgumentNotNull(disposing);
            if (_binding_object == null) return;
            foreach (var item in _binding_object) {
                disposing(item);
            }
            _binding_object.Clear();
        }

        protected internal abstract object ValueCore { get; set; }
        public override string ToString() {
            return base.ToTypeString();
        }
    }
    [Serializable]
    public class ValueWatcher<T> : ValueWatcher {
        private bool _changable = true;
        private readonly IEqualityComparer<T> _comparer;
        private T _value;

        public ValueWatcher()
            : this(default(T)) {
        }
        /// <summary>
        /// firstValue is stored as given, without passing through ToValid.
        /// </summary>
        public ValueWatcher(T firstValue, IEqualityComparer<T> comparer = null) {
            _comparer = comparer ?? ValueComparers.EqualityComparer<T>();
            _value = firstValue;
        }

        protected internal override object ValueCore {
            get { return Value; }

            // Values that are not a T, including null, are ignored instead of throwing.
            set {
                if (value is T) {
                    Value = (T)value;
                }
            }
        }
        public T Value {
            get { return _value; }
            // Order matters: the Changable gate, then validation, then the equality check, so a
            // value that is clamped back to the current one raises nothing.
            set {
                if (!_changable) {
                    return;
                }
                value = ToValid(value);
                if (_comparer.Equals(_value, value)) {
                    return;
                }
                _value = value;
                // Handlers run with events off, so a handler that assigns Value back, as the
                // WindowForms bindings do, updates the field but raises no nested event.
                if (IsEventEnable)
                    DoOffEventTask(OnValueChanged);
            }
        }
        public bool Changable {
            get { return _changable; }
            set { _changable = value; }
        }
        protected void ToValid() {
            _value = ToValid(_value);
        }
        protected virtual T ToValid(T newValue) {
            return newValue;
        }
    }
    public class ValueWatcherFunc<T> : ValueWatcher<T> {
        private readonly Func<T, T> _to_valid;
        /// <summary>
        /// The toValid function replaces ToValid for every later assignment, but firstValue is not
        /// passed through it.
        /// </summary>
        public ValueWatcherFunc(T firstValue, Func<T, T> toValid)
            : base(firstValue) {
            Checker.ArgumentNotNull(toValid);
            _to_valid = toValid;
        }
        protected sealed override T ToValid(T update) {
            return _to_valid.Invoke(update);
        }
    }
}
