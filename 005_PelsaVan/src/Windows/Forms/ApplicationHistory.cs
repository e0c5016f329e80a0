/*
 * Keeps an undo/redo history as a linked list of states built by the subclass's MakeState, with a
 * cursor node marking the state now in effect. Record appends a new state after the cursor,
 * discarding any redo branch and possibly merging it into the cursor's state. Undo and Redo move
 * the cursor and call Apply on the state they land on. A check point node marks one chosen state,
 * and a nullable flag records whether the cursor is on it, after it or before it. Every change to
 * the list runs under a reentrancy guard, so work done inside Apply or MakeState records nothing.
 */
using System;
using System.Collections.Generic;
using PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
    public abstract class ApplicationHistory : NonElement
    {
        readonly LinkedList<State> _core = new LinkedList<State>();
        /// <summary>
        /// Null means the cursor is on the check point, true means the check point lies behind the
        /// cursor (or none is set), and false means it lies ahead. It starts null, so IsCheckPoint
        /// is true before anything is recorded.
        /// </summary>
        bool? _check_point_is_previous = null;
        protected abstract State MakeState(object arg);
        bool _ignore_record;
        LinkedListNode<State> _current;
        LinkedListNode<State> _check_point;
        public void SetCheckPoint()
        {
            _check_point = _current;
            _check_point_is_previous = null;
            OnCheckPointChanged();
        }
        /// <summary>
        /// The final Record seeds the list with a first state. CanUndo needs a predecessor, so this
        /// first state can never be undone.
        /// </summary>
        public void ResetHistory()
        {
            _check_point = null;
            _check_point_is_previous = true;
            _current = null;
            _core.Clear();
            Record();
        }
        public void Record()
        {
            Record(null);
        }
        /// <summary>
        /// Returns false without running the action when it is null or another guarded action is
        /// already running. A Record reached from inside Apply, Undo or MakeState is therefore
        /// silently dropped. The finally block clears the guard even if the action throws.
        /// </summary>
        public bool IgnoreRecording(Action action)
        {
            if ((action == null) || _ignore_record)
            {
                return false;
            }
            _ignore_record = true;
            try
            {
                action();
            }
            finally
            {
                _ignore_record = false;
            }
            return true;
        }
        protected void Record(object arg)
        {
            IgnoreRecording(() =>
            {
                var new_state = MakeState(arg);
                // Merging is skipped when the cursor is the check point, so the marked state is
                // never folded into a later one.
                if ((_current != null) && (_current != _check_point))
                {
                    // A non-null result takes the cursor's place: the cursor steps back and the
                    // old node is removed, so the merged state is appended at the same position
                    // below.
                    var n = _current.Value.TryToCombine(new_state);
                    if (n != null)
                    {
                        new_state = n;
                        var deled = _current;
                        _current = _current.Previous;
                        deled.RemoveAfterAll();
                        deled.Remove();
                    }
                }
                _check_point_is_previous = true;
                if (_current != null)
                {
                    // Appending after the cursor first drops whatever redo states followed it.
                    _current.RemoveAfterAll();
                    _current = _current.AddAfter(new_state);
                }
                else
                {
                    _current = _core.AddFirst(new_state);
                }
                OnStateChanged();
            });
        }
        public bool CanUndo
        {
            get
            {
                return (_current != null) && (_current.Previous != null);
            }
        }
        public bool CanRedo
        {
            get
            {
                return (_current != null) && (_current.Next != null);
            }
        }
        public bool Undo()
        {
            if (CanUndo)
            {
                return IgnoreRecording(() =>
                {
                    // A Change reverts its own effect before the earlier state is reapplied. Any
                    // other state is simply superseded by applying its predecessor.
                    var change = _current.Value as State.Change;
                    if (change != null)
                    {
                        change.Undo();
                    }
                    _current = _current.Previous;
                    _current.Value.Apply();
                    CurrentUpdated(false);
                });
            }
            return false;
        }
        public bool Redo()
        {
            if ((!_ignore_record) && CanRedo)
            {
                return IgnoreRecording(() =>
                {
                    _current = _current.Next;
                    _current.Value.Apply();
                    CurrentUpdated(true);
                });
            }
            return false;
        }
        public bool IsCheckPoint
        {
            get
            {
                return !_check_point_is_previous.HasValue;
            }
        }
        void CurrentUpdated(bool forward)
        {
            // With no check point the flag is kept. Landing on the check point sets it to null.
            // Otherwise an existing value is kept, and a null value (just leaving the check point)
            // becomes the direction moved. For example, undoing from the check point gives false,
            // so CheckPointIsNext turns true.
            _check_point_is_previous = (_check_point != null) ? ((_check_point != _current) ? _check_point_is_previous ?? forward : default(bool?)) : _check_point_is_previous;
            OnStateChanged();
        }
        protected virtual void OnStateChanged()
        {
        }
        protected virtual void OnCheckPointChanged()
        {
        }
        protected bool CheckPointIsNext
        {
            get
            {
                return _check_point_is_previous.HasValue && !_check_point_is_previous.Value;
            }
        }
        protected IEnumerable<State> AllStates()
        {
            return _core.ToEnumerable();
        }
        /// <summary>
        /// Yields states from the cursor toward the check point, both ends included. If no check
        /// point is set and the flag is true, the walk runs back to the first state.
        /// </summary>
        protected IEnumerable<State> CurrentToCheckPoint()
        {
            if (!_check_point_is_previous.HasValue)
            {
                if (_current != null)
                {
                    yield return _current.Value;
                }
            }
            else if (_check_point_is_previous.Value)
            {
                var node = _current;
                while (node != null)
                {
                    yield return node.Value;
                    if (node == _check_point)
                    {
                        break;
                    }
                    node = node.Previous;
                }
            }
            else
            {
                var node = _current;
                while (node != null)
                {
                    yield return node.Value;
                    if (node == _check_point)
                    {
                        break;
                    }
                    node = node.Next;
                }
            }
        }
        protected State Current
        {
            get
            {
                if (_current != null)
                {
                    return _current.Value;
                }
                return null;
            }
        }
        protected State Next
        {
            get
            {
                if (_current != null)
                {
                    if (_current.Next != null)
                    {
                        return _current.Next.Value;
                    }
                    return null;
                }
                return null;
            }
        }
        protected State Previous
        {
            get
            {
                if (_current != null)
                {
                    if (_current.Previous != null)
                    {
                        return _current.Previous.Value;
                    }
                    return null;
                }
                return null;
            }
        }
        public override string ToString()
        {
            if (_current == null)
            {
                return this.ToTypeString();
            }
            return _current.ToString();
        }
        /// <summary>
        /// The private constructor lets only the nested Result and Change classes derive directly.
        /// </summary>
        protected abstract class State : NonElement
        {
            public abstract void Apply();
            State()
            {
            }
            public override string ToString()
            {
                return this.ToTypeString();
            }
            /// <summary>
            /// Returning null keeps the two states as separate history entries. A non-null result
            /// replaces this state in Record.
            /// </summary>
            public virtual State TryToCombine(State next)
            {
                return null;
            }
            public abstract class Result : State
            {
                protected Result()
                {
                }
            }
            public abstract class Change : State
            {
                protected Change()
                {
                }
                public abstract void Undo();
            }
        }
    }
}
