/*
 * Gives a derived class T dynamic member access: member reads and writes, indexers, calls,
 * conversions and operators on a dynamic instance are all resolved by name against accessor
 * delegates. A static constructor builds one getter table and one setter table per T from its
 * public properties and methods. Derived classes can add further pairs per instance through two
 * virtual hooks. Each dynamic operation turns its binder into one or more names and looks them up
 * with BestMatch under EditInvariantIgnoreCase, first in the static table and then in the instance
 * pairs. When nothing matches it falls back to DynamicObject's default, which reports the
 * operation as unsupported.
 */
namespace PelsaVan.IO
{
    using PelsaVan;
    using System;
    using System.Linq;
    using System.Dynamic;
    using PelsaVan.Text;
    using PelsaVan.Reflection;
    using System.Reflection;
    using System.Collections.Generic;
    using System.ComponentModel;

    public abstract class DynamicCandicate<T> : DynamicObject where T : DynamicCandicate<T>
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each T gets its own
        /// tables, shared by all its instances and filled once by the static constructor.
        /// </summary>
        static readonly IDictionary<string, Func<T, object>> __getter = new SortedList<string, Func<T, object>>();
        static readonly IDictionary<string, Action<T, object>> __setter = new SortedList<string, Action<T, object>>();

        static DynamicCandicate()
        {
            var type = typeof(T);
            foreach (var prop in type.GetProperties())
            {
                // Properties that ToDynamicDelegateClass cannot wrap return null and are skipped;
                // each wrapped one gets a getter, and a setter only when HasSetter is true.
                var dyn = prop.ToDynamicDelegateClass<T>();
                if (dyn != null)
                {
                    __getter[prop.Name] = dyn.Get;
                    if (dyn.HasSetter) __setter[prop.Name] = dyn.Set;
                }
            }
            foreach (var meth in type.GetMethods())
            {
                // Methods are registered after properties under the same name keys, so a method
                // named like a property replaces that property's entry, and among overloads the
                // last one that converts wins; a conversion that throws is swallowed and that
                // method is left out.
                if (meth.ReturnType != typeof(void) && meth.GetParameters().Where(p => !p.HasDefault()).Any())
                {
                    try
                    {
                        __getter[meth.Name] = meth.ToDynamicDelegate<Func<T, Object>>();
                    }
                    catch (Exception) { }
                }
                // Setter candidates are methods with at least one parameter where some parameter
                // after the first has no default; as above, failed conversions are dropped.
                if (meth.GetParameters().Length > 0 && meth.GetParameters().Skip(1).Where(p => !p.HasDefault()).Any())
                {
                    try
                    {
                        __setter[meth.Name] = meth.ToDynamicDelegate<Action<T, Object>>();
                    }
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// Hidden from editor completion; both helpers only forward to the object implementations.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        #region StaticMethod
        public static new bool Equals(object objA, object objB)
        {
            return DynamicObject.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(Object objA, Object objB)
        {
            return DynamicObject.ReferenceEquals(objA, objB);
        }
        #endregion

        protected DynamicCandicate()
        {
            // Guarantees the instance is a T, which the (T)this casts in TryGet and TrySet depend
            // on.
            Checker.ArgumentTrue(this is T);
        }
        /// <summary>
        /// Returning null means no extra pairs; the private wrappers below turn null into an empty
        /// sequence.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, Func<T, object>>> GetValueGettersCore()
        {
            return null;
        }
        protected virtual IEnumerable<KeyValuePair<string, Action<T, object>>> SetValueSettersCore()
        {
            return null;
        }

        IEnumerable<KeyValuePair<string, Func<T, object>>> GetValueGetters()
        {
            return GetValueGettersCore() ?? GetValueGettersCore().ToEmpty();
        }
        IEnumerable<KeyValuePair<string, Action<T, object>>> SetValueSetters()
        {
            return SetValueSettersCore() ?? SetValueSettersCore().ToEmpty();
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Names come from both static tables and both instance hooks, with duplicates removed,
            // since a property with a setter appears in both tables.
            var ans = __getter.Keys.Concat(__setter.Keys);
            ans = ans.Concat(GetValueGetters().SelectKey());
            ans = ans.Concat(SetValueSetters().SelectKey());
            return ans.Distinct();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var ans = TryGet(binder.Name);
            if (ans.Key)
            {
                result = ans.Value;
                return true;
            }
            return base.TryGetMember(binder, out result);
        }
        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Index values are tried as member names, together with any named-argument names, e.g.
            // obj["Width"] reads the member that matches "Width".
            var names = indexes.ConcatItem(binder.CallInfo.ArgumentNames);

            var ans = TryGet(names);
            if (ans.Key)
            {
                result = ans.Value;
                return true;
            }
            return base.TryGetIndex(binder, indexes, out result);
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // A conversion is answered by a member whose name matches the target type's type
            // string, so a member named after a type acts as a conversion to it.
            var ans = TryGet(binder.Type.ToTypeString());
            if (ans.Key)
            {
                result = ans.Value;
                return true;
            }
            return base.TryConvert(binder, out result);
        }

        public override bool TryUnaryOperation(UnaryOperationBinder binder, out object result)
        {
            // The operation's ExpressionType name, such as Negate or Not, is looked up as a member
            // name.
            var ans = TryGet(binder.Operation.ToString());
            if (ans.Key)
            {
                result = ans.Value;
                return true;
            }
            return base.TryUnaryOperation(binder, out result);
        }
        public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
        {
            // A binary operator reads and writes the member named after the operation, such as
            // Add, with the right operand as the argument.
            if (TryGetSet(binder.Operation.ToString().Cash().Repeat(), arg.Cash().Repeat(), out result)) return true;
            return base.TryBinaryOperation(binder, arg, out result);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // The invoked name is repeated once per argument, so each argument is offered to the
            // member of that name; named-argument names follow.
            if (TryGetSet(args.Select(_ => binder.Name).Concat(binder.CallInfo.ArgumentNames), args.ConcatItem(args), out result)) return true;
            return base.TryInvokeMember(binder, args, out result);
        }
        public override bool TryInvoke(InvokeBinder binder, object[] args, out object result)
        {
            if (TryGetSet(binder.CallInfo.ArgumentNames, args, out result)) return true;
            return base.TryInvoke(binder, args, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (TrySet(binder.Name, value)) return true;
            return base.TrySetMember(binder, value);
        }
        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            var names = indexes.ConcatItem(binder.CallInfo.ArgumentNames);
            var values = names.Select(_ => value);

            if (TrySet(names, values)) return true;
            return base.TrySetIndex(binder, indexes, value);
        }

        /// <summary>
        /// Both the read and the write are always attempted; result holds the value read before the
        /// writes, and success means either side matched.
        /// </summary>
        bool TryGetSet(IEnumerable<object> names, IEnumerable<object> args, out object result)
        {
            result = null;
            var ans = TryGet(names);
            var eks = TrySet(names, args);
            if (ans.Key) result = ans.Value;
            return ans.Key || eks;
        }

        KeyValuePair<bool, object> TryGet(IEnumerable<object> names)
        {
            // Names are tried in order and the first one a getter answers wins; when none does,
            // the result is a false key with a null value.
            var ans = names.Where().Select(name => TryGet(name.ToString())).Where(found => found.Key).FirstOrDefault(false.Cash().WithValue<object>(null));
            return ans;
        }
        protected KeyValuePair<bool, object> TryGet(string name)
        {
            Checker.ArgumentNotNull(name);

            var ans = __getter.Concat(GetValueGetters()).BestMatch(name, pair => pair.Key, StringCompareOptions2.EditInvariantIgnoreCase);
            // A match reported as IsAbsolutelyDifferent counts as not found; any other match
            // invokes that getter on this instance.
            if (ans.Key.IsAbsolutelyDifferent) return false.Cash().WithValue<object>(null);

            return true.Cash().WithValue(ans.Value.Value((T)this));
        }

        bool TrySet(IEnumerable<object> names, IEnumerable<object> args)
        {
            // Pairs whose key text is null or whitespace are skipped; Aggregate consumes every
            // pair, so all matching setters run, and the result is true if any of them did.
            var ans = Enumerable2.ZipKey(args, names).Where(pair => !pair.Key?.ToString().IsNullOrWhiteSpace() ?? false).Select(pair => TrySet(pair.Key.ToString(), pair.Value)).Aggregate(false, (x, y) => x || y);
            return ans;
        }
        protected bool TrySet(string name, object arg)
        {
            // A null argument is rejected by this check before any lookup takes place.
            Checker.ArgumentNotNull(arg);
            // Lookup follows the same rule as TryGet, over the static setter table and then the
            // instance setter pairs.
            var ans = __setter.Concat(SetValueSetters()).BestMatch(name, pair => pair.Key, StringCompareOptions2.EditInvariantIgnoreCase);
            if (ans.Key.IsAbsolutelyDifferent) return false;

            ans.Value.Value((T)this, arg);
            return true;
        }
    }
}
