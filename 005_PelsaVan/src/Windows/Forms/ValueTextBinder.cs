/*
 * Makes a ValueWatcher readable and writable as text, so that a text control can share the watched
 * value. Text is formatted through ToText and read back through Parse. Subscribers to TextChanged
 * are attached directly to ValueChanged. ValueTextBinderInt adds a clamped integer range on top of
 * this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PelsaVan.Text;

namespace PelsaVan.Windows.Forms {
    [Serializable]
    public class ValueTextBinder<T> : ValueWatcher<T>, ITextWatcher {
        public ValueTextBinder()
            : this(default(T)) {
        }
        public ValueTextBinder(T firstValue, IEqualityComparer<T> comparer = null)
            : base(firstValue, comparer) {
        }

        protected virtual string ToText(T value) {
            if (value == null) {
                return "";
            }
            return value.ToString();
        }
        protected virtual T Parse(string text) {
            return OperationInfoConverter.To<T>(text, Value);
        }

        public string Text {
            get { return ToText(Value); }
            // A null text leaves Value unchanged, but ValueChanged is still raised, so listeners
            // can re-read the current text.
            set {
                if (value != null) {
                    Value = Parse(value);
                }
                OnValueChanged();
            }
        }
        public event Action TextChanged {
            add { ValueChanged += value; }
            remove { ValueChanged -= value; }
        }
    }
    [Serializable]
    public class ValueTextBinderInt : ValueTextBinder<int> {
        /// <summary>
        /// Default range is 0 to 100; the constructor's initial 0 lies inside it.
        /// </summary>
        int _min_value;
        int _max_value = 100;
        public ValueTextBinderInt()
            : base(0) {
        }
        public int MinValue {
            get { return _min_value; }
            // The new minimum is capped at the current maximum: with max 100, setting 150 stores
            // 100. ToValid() then re-clamps the stored value without raising ValueChanged.
            set {
                _min_value = System.Math.Min(_max_value, value);
                ToValid();
            }
        }
        public int MaxValue {
            get { return _max_value; }
            // The new maximum is never below the minimum. Lowering it below the current value, say
            // 80 to max 50, silently stores 50.
            set {
                _max_value = System.Math.Max(_min_value, value);
                ToValid();
            }
        }
        protected override int ToValid(int newValue) {
            return System.Math.Min(System.Math.Max(newValue, _min_value), _max_value);
        }
    }
}
