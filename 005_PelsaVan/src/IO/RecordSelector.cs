/*
 * Keeps an indexed set of column selectors that read typed values out of a record of strings and
 * write values back into one. Plain columns come from headers or from the Add overloads. Composite
 * selectors are built by reflection: MakeFactoryCore searches a type's constructors and static
 * factory methods for the one whose parameters match the most columns, unfolding parameter types
 * under dotted labels, and MakeSelectorCore compiles the winner into a function over the record.
 * The same search, fed with MakeExpressionCore, builds a LambdaExpression from named parameters
 * instead of columns. AddSelector works the other way for output, adding a dotted sub-column for
 * each property so that writing a value also writes its parts. Each new selector takes its index
 * from Add and keeps a reference to this set.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using PelsaVan.Data;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.IO
{
  /// <summary>
  /// Selectors sit in _selectors at the position given by their index. GetItem and the indexer pass
  /// the slot through Checker.ShouldNotBeNull, while ContainsKey reports an empty slot as false.
  /// </summary>
  public class RecordSelector : Data.DataHeadSetCore<ColumnSelector>
  {
    /// <summary>
    /// Takes the first empty slot of _selectors, or Count when no slot is empty, and passes that
    /// index to maker so the new selector knows its own position. If the slot is already filled
    /// once maker returns, the stored selector must carry the same name and is kept, but the new
    /// one is still returned. Otherwise the new selector is appended.
    /// </summary>
    private T Add<T>(Func<int, T> maker)
      where T : ColumnSelector
    {
      var index = _selectors
        .Indexed()
        .Where(i => i.Element == null)
        .SelectIndex().FirstOrDefault(_selectors.Count);

      var selector = maker.Invoke(index);
      if (ContainsKey(index))
      {
        Checker.ArgumentTrue(_selectors[index].Name == selector.Name);
      }
      else
      {
        _selectors.Add(selector);
      }
      return selector;
    }

    public ColumnSelector this[int columnIndex]
    {
      get
      {
        return GetItem(columnIndex);
      }
    }

    /// <summary>
    /// Counts every slot, empty ones included, so it is also the index the next Add uses when no
    /// slot is empty.
    /// </summary>
    public sealed override int ColumnCount
    {
      get
      {
        return _selectors.Count;
      }
    }

    protected sealed override ColumnSelector GetItem(int columnIndex)
    {
      return Checker.ShouldNotBeNull(_selectors[columnIndex]);
    }

    /// <summary>
    /// Returns false for a negative index, an index at or past the end, or an empty slot, without
    /// reaching Checker.
    /// </summary>
    public bool ContainsKey(int columnIndex)
    {
      if (columnIndex < 0 || _selectors.Count <= columnIndex)
      {
        return false;
      }

      var contains = _selectors[columnIndex] != null;
      return contains;
    }

    /// <summary>
    /// A null entry counts as a free slot for Add and as absent for ContainsKey.
    /// </summary>
    private readonly IList<ColumnSelector> _selectors = new List<ColumnSelector>();

    public RecordSelector() { }
    /// <summary>
    /// Adds one selector per header through Add(IDataHead, object). Each one gets the
    /// invalid-object default for the header's value type.
    /// </summary>
    public RecordSelector(Data.DataHeadSetCore headers)
    {
      Checker.ArgumentNotNull(headers);
      headers.Cast.Eval(head => this.Add(head));
    }

    /// <summary>
    /// Builds a composite selector for dataType from existing columns. A non-empty name prefixes
    /// every looked-up label (with "p", a parameter x searches for "p.x") and becomes the new
    /// header's name. labelComparer switches lookup from MatchOf to GetColumn, and maxNest limits
    /// how deep parameter types are unfolded. Returns null when no constructor or factory can be
    /// fed.
    /// </summary>
    public ColumnSelector MakeSelector
    (
      System.Type dataType,
      string name = null,
      IEqualityComparer<string> labelComparer = null,
      int maxNest = 1
    )
    {
      var selector = MakeSelectorCore(name, labelComparer, maxNest, dataType);
      return selector;
    }

    public ColumnSelector<T> MakeSelector<T>
    (
      string name = null,
      T @default = default(T),
      IEqualityComparer<string> labelComparer = null,
      int maxNest = 1
    )
    {
      var selector = MakeSelectorCore(name, labelComparer, maxNest, typeof(T));
      return (selector as ColumnSelector<T>)?.ChangeDefault(@default);
    }

    /// <summary>
    /// Each entry is a lambda such as () =&gt; obj.Width whose body names a member. That member
    /// becomes a ParameterExpression typed and named after it; a constructor gives its declaring
    /// type, named by the type string. MakeExpression wires those parameters into a construction of
    /// dataType, and only the parameters the body uses stay in the lambda's signature.
    /// </summary>
    public static System.Linq.Expressions.LambdaExpression MakeLambdaExpression
    (
      System.Type dataType,
      int maxNest,
      params System.Linq.Expressions.Expression<Func<object>>[] parameters
    )
    {
      Checker.ArgumentNotNull(parameters);

      var cands = parameters
        .Where()
        .Select((param) =>
        {
          var member = param.Body.GetMember();
          return TypeInference.TypeSwitch(member.Cash(), default(ParameterExpression))
            .Case<System.Reflection.ConstructorInfo>(ctor => 
              Expression.Parameter(ctor.DeclaringType, ctor.DeclaringType.ToTypeString()))
            .Case<System.Reflection.MethodInfo>(method => 
              Expression.Parameter(method.ReturnType, method.Name))
            .Case<System.Reflection.PropertyInfo>(prop => 
              Expression.Parameter(prop.PropertyType, prop.Name))
            .Case<System.Reflection.FieldInfo>(field => 
              Expression.Parameter(field.FieldType, field.Name))
            .Result;
        })
        .Where()
        .ToArray();

      var body = MakeExpression(dataType, cands, maxNest);
      // The lambda is named with dataType's type string.
      var lambda = Expression.Lambda
        (
          body, 
          dataType.ToTypeString(), 
          cands.Where(c => body.Contains(c))
        );

      return lambda;
    }

    /// <summary>
    /// Parameters stand in for columns. A constructor or factory argument is met by the candidate
    /// whose type is down-castable to the argument type and whose name best matches the label.
    /// Names are compared while skipping parenthesized parts, white space, and differing
    /// word-extension and special characters.
    /// </summary>
    public static Expression MakeExpression
    (
      System.Type dataType,
      IEnumerable<ParameterExpression> parameters,
      int maxNest = 1
    )
    {
      Checker.ArgumentNotNull(dataType);
      Checker.ArgumentNotNull(parameters);

      var cands = parameters
        .Where()
        .ToArray();

      int argCount;
      var result = MakeFactoryCore
        (
          dataType,
          "",
          maxNest,
          (name, type) => TypeInference.ReturnAs<Expression>
            (
              cands
                .Where(param => param.Type.IsDownCastableTo(type))
                .BestMatch
                  (
                    name, 
                    param => param.Name, 
                    StringCompareOptions.SkipParenthesized 
                      | StringCompareOptions.SkipWhiteSpaceCodePoints
                      | StringCompareOptions.SkipDifferentWordExtensionCodePoints
                      | StringCompareOptions.SkipDifferentSpecialCharactorCodePoints
                  )
                .Value
            ),
          MakeExpressionCore,
          out argCount
        );

      return result;
    }

    #region version 1
    #pragma warning disable CS0219

    /// <summary>
    /// Chooses how a label becomes a column: GetColumn with the caller's comparer, or MatchOf when
    /// no comparer is given. MakeFactoryCore then calls back into the five-argument
    /// MakeSelectorCore to register the composite selector.
    /// </summary>
    private ColumnSelector MakeSelectorCore
    (
      string name,
      IEqualityComparer<string> labelComparer,
      int maxNest,
      System.Type dataType
    )
    {
      Checker.ArgumentNotNull(dataType, 2);

      Func<string, System.Type, ColumnSelector> searchSelector;
      if (labelComparer != null)
      {
        searchSelector = (label, type) => this.GetColumn(label, type, labelComparer);
      }
      else
      {
        searchSelector = (label, type) => this.MatchOf(label, type);
      }

      int argCount;
      var selector = MakeFactoryCore
      (
        dataType,
        name ?? "",
        maxNest,
        searchSelector,
        MakeSelectorCore,
        out argCount
      );

      return selector;
    }

    /// <summary>
    /// Recursive search shared by the column and expression builders. Candidates are every public
    /// constructor of type plus every public static method returning exactly type. Each parameter
    /// is first looked up with searchSelector under its dotted label. If that fails, the
    /// parameter's own type is unfolded one level deeper under that label, unless the parameter
    /// name already occurs in the path, which stops a.b.a cycles. Returns null when maxNest is
    /// below zero or no candidate has every parameter filled.
    /// </summary>
    static TFactory MakeFactoryCore<TFactory>
    (
      System.Type type,
      string propertyName,
      int maxNest,
      Func<string, System.Type, TFactory> searchSelector,
      Func<TFactory [], System.Reflection.MethodBase, IDictionary<System.Reflection.PropertyInfo, TFactory>, System.Type, string, TFactory> makeFactoryCore,
      out int argCount
    )
      where TFactory : class
    {
      argCount = 0;
      if (maxNest < 0)
      {
        return null;
      }

      var ctor_methods_mins = type
        .GetMethods()
        .Where(m => m.ReturnType == type && m.IsStatic)
        .Select(TypeInference.ReturnAs<System.Reflection.MethodBase>)
        .ConcatItem(type.GetConstructors())
        .Select
        (
          c => new
          {
            Method = c,
            Arguments = c.GetParameters().Select(arg =>
            {
              // Top-level labels are bare parameter names; deeper ones carry the path, so
              // parameter y of a nested argument pos is looked up as "pos.y".
              var label = (propertyName.Length == 0 ? "" : propertyName + ".") + arg.Name;
              // A parameter found directly counts as one column. An unfolded one reports through
              // argc how many columns its own winner used.
              var argc = 1;
              var factory = default(TFactory);
              factory = searchSelector.Invoke(label, arg.ParameterType);
              if (factory == null)
              {
                if(propertyName.Length == 0 
                  || !propertyName.Split('.').Contains(arg.Name))
                factory = MakeFactoryCore
                  (
                    arg.ParameterType, 
                    label, 
                    maxNest - 1, 
                    searchSelector, 
                    makeFactoryCore, 
                    out argc
                  );
              }

              return new
              {
                ArgumentCount = argc,
                Selector = factory
              };
            })
            .ToArray(),
          }
        );

      // Among fully satisfied candidates, the one using the most columns wins. A constructor (x,
      // y) with both found scores 2 and beats a constructor (x) scoring 1; an argument unfolded
      // into two columns also adds 2. FirstOrDefault takes one candidate when several tie.
      var ctor_factory_count_min = ctor_methods_mins
        .Where(c => c.Arguments.All(arg => arg.Selector != null))
        .MaxBy(c => c.Arguments.Sum(arg => arg.ArgumentCount))
        .FirstOrDefault();

      if (ctor_factory_count_min == null || ctor_factory_count_min.Arguments == null)
      {
        return null;
      }

      // argCount hands the winner's column total to the caller, and a recursive call stores it as
      // its argc.
      argCount = ctor_factory_count_min.Arguments.Sum(arg => arg.ArgumentCount);

      // A winner that uses no columns, such as a parameterless constructor on a type with no
      // property matching a column, yields null, so no reader is ever built from nothing but
      // defaults.
      var initializing = GetInitializingProperties(type, searchSelector);
      if (ctor_factory_count_min.Method == null || argCount == 0 && initializing.Count == 0)
      {
        return null;
      }

      // Arguments stay in parameter order, which the builder relies on when pairing them with the
      // method's parameters.
      var args = ctor_factory_count_min.Arguments.Select(arg => arg.Selector).ToArray();
      var selector = makeFactoryCore.Invoke
      (
        args, 
        ctor_factory_count_min.Method, 
        initializing, 
        type, 
        propertyName
      );

      return selector;
    }

    /// <summary>
    /// Collects the public settable properties of type that searchSelector can fill, keyed by
    /// PropertyInfo. Lookup uses the bare property name, not the dotted path of the enclosing
    /// parameter.
    /// </summary>
    static IDictionary<System.Reflection.PropertyInfo, TFactory> GetInitializingProperties<TFactory>
    (
      System.Type type,
      Func<string, System.Type, TFactory> searchSelector
    )
      where TFactory : class
    {
      return type
        .GetProperties()
        .Where(prop => prop.GetSetMethod() != null)
        .ZipValue(prop => searchSelector.Invoke(prop.Name, prop.PropertyType))
        .Where(pair => pair.Value != null)
        .ToDictionary();
    }

    /// <summary>
    /// Bridges from a runtime Type to the generic MakeSelectorCore&lt;T&gt;.
    /// ModuleInfo.InvokeInstanceMethod receives a lambda naming MakeSelectorCore&lt;object&gt;, the
    /// type and the arguments, and returns the result as a ColumnSelector.
    /// </summary>
    ColumnSelector MakeSelectorCore
    (
      ColumnSelector [] args, 
      System.Reflection.MethodBase selectMethod, 
      IDictionary<System.Reflection.PropertyInfo, ColumnSelector> initializing,
      Type type,
      string name
    )
    {
      return PelsaVan.Reflection.ModuleInfo.InvokeInstanceMethod<ColumnSelector>
      (
        () => this.MakeSelectorCore<object>
        (
          args,
          selectMethod,
          initializing,
          name
        ),
        type,
        args,
        selectMethod,
        initializing,
        name
      );
    }

    /// <summary>
    /// Checks that selectMethod and its declaring type are not generic and that it takes no more
    /// parameters than there are argument selectors. Also checks that each argument's value type
    /// inherits the matching parameter type. It then registers a function column with default(T) as
    /// its default.
    /// </summary>
    ColumnSelector<T> MakeSelectorCore<T>
    (
      ColumnSelector [] args,
      System.Reflection.MethodBase selectMethod,
      IDictionary<System.Reflection.PropertyInfo, ColumnSelector> initializing,
      string name
    )
    {
      Checker.ArgumentNotNull(selectMethod);
      Checker.ArgumentTrue(!selectMethod.IsGenericMethod);
      Checker.ArgumentTrue(!selectMethod.DeclaringType.IsGenericType);
      var parameters = selectMethod.GetParameters();
      Checker.ArgumentTrue(parameters.Length <= args.Length);
      Checker.ArgumentTrue(!parameters.Skip(args.Length).Any(param => param.HasDefault()));
      Checker.ArgumentTrue
      (
        parameters
          .Select((param, i) => args[i].ValueType.Inherits(param.ParameterType))
          .All()
      );

      // MakeSelectFunc may fill in name from the method or type name when it is null or empty (the
      // top level has no property path), so it runs before name is used for the header.
      var makeSelectFunc = MakeSelectFunc<T>(args, selectMethod, initializing, ref name);
      // The setter is null only when there are no argument selectors; ColumnSelectorFunc then
      // writes through the base behaviour alone.
      var makeSetterFunc = MakeSetterFunc<T>(args);

      var selector = this.AddSelector(name.ToDataHead(typeof(T)), makeSelectFunc, default(T), makeSetterFunc);
      return selector;
    }

    /// <summary>
    /// Compiles a reader that calls the static factory or constructor with each argument selector's
    /// value. If any properties were matched, it then sets them on the created object from their
    /// own selectors. A static method must return a type inheriting T, and a constructor's
    /// declaring type must inherit T.
    /// </summary>
    static Func<IEnumerable<string>, T> MakeSelectFunc<T>
    (
      ColumnSelector [] args, 
      System.Reflection.MethodBase selectMethod,
      IDictionary<System.Reflection.PropertyInfo, ColumnSelector> initializing,
      ref string name
    )
    {
      Func<IEnumerable<string>, T> selet_func;

      if (selectMethod is System.Reflection.MethodInfo)
      {
        var method = selectMethod as System.Reflection.MethodInfo;
        Checker.ArgumentTrue(selectMethod.IsStatic);
        Checker.ArgumentTrue(method.ReturnType.Inherits(typeof(T)));

        name = string.IsNullOrEmpty(name) ? selectMethod.Name : name;
        selet_func = MakeSelectFunc<T>(args, ex_args => System.Linq.Expressions.Expression.Call(method, ex_args));
      }
      else
      {
        var ctor = selectMethod as System.Reflection.ConstructorInfo;
        Checker.ArgumentTrue(ctor.DeclaringType.Inherits(typeof(T)));

        name = string.IsNullOrEmpty(name) ? ctor.DeclaringType.ToTypeString() : name;
        selet_func = MakeSelectFunc<T>(args, ex_args => System.Linq.Expressions.Expression.New(ctor, ex_args));
      }

      if (initializing.Count > 0)
      {
        var original_selector = selet_func;
        var inis = initializing
          .SelectKeys(prop => prop.GetSetMethod())
          .ToArray();

        // On each call, every matched property is set through reflection after construction, each
        // value read from the same record.
        selet_func = rec =>
        {
          var value = original_selector(rec);
          foreach (var ini in inis)
          {
            ini.Key.Invoke(value, new object[] { ini.Value.ToValueBase(rec) });
          }

          return value;
        };
      }

      return selet_func;
    }

    /// <summary>
    /// Builds one expression tree: each argument becomes a call to
    /// ColumnSelector&lt;V&gt;.ToValue(rec) on the argument selector held as a constant, with V its
    /// value type. For Point(int x, int y) the compiled delegate is rec =&gt; new
    /// Point(selX.ToValue(rec), selY.ToValue(rec)). Compiling happens once here, not once per
    /// record.
    /// </summary>
    static Func<IEnumerable<string>, T> MakeSelectFunc<T>
    (
      ColumnSelector [] args, 
      Func<System.Linq.Expressions.Expression [], System.Linq.Expressions.Expression> bodyMaker
    )
    {
      // The ColumnSelector<object> form only serves to obtain the MethodInfo of ToValue;
      // ChangeDeclaringGenerics below retargets it to each argument's own value type.
      var to_value = ModuleInfo.GetMethod(() => (args[0] as ColumnSelector<object>).ToValue((IEnumerable<string>)null));

      var ex_parameter = System.Linq.Expressions.Expression.Parameter(typeof(IEnumerable<string>), "rec");

      var ex_args = args
        .Select(other =>
        {
          var ex_other = System.Linq.Expressions.Expression.Constant(other);
          var call_other_selector = to_value.ChangeDeclaringGenerics(other.ValueType);
          var body = System.Linq.Expressions.Expression.Call(ex_other, call_other_selector, ex_parameter);
          return TypeInference.ReturnAs<System.Linq.Expressions.Expression>(body);
        })
        .ToArray();

      var selet_func = System.Linq.Expressions.Expression.Lambda<Func<IEnumerable<string>, T>>
        (
          bodyMaker(ex_args), 
          ex_parameter
        )
        .Compile();

      return selet_func;
    }

    /// <summary>
    /// Builds the write-back for a composite value. Each argument column is paired with the
    /// property getter or parameterless instance method of T whose name best matches the column
    /// name and whose return type can be down-cast to the column type. Pairs judged absolutely
    /// different, or without a method, are dropped.
    /// </summary>
    static Func<T, IList<string>, string> MakeSetterFunc<T>(ColumnSelector [] args)
    {
      if (args.Length == 0)
      {
        return null;
      }

      var pairs = args
        .ZipKey
        (
          col => typeof(T).GetProperties()
            .Select(prop => prop.GetGetMethod())
            .Where()
            .Concat(typeof(T).GetMethods())
            .Where(method => !method.IsStatic && method.GetParameters().Length == 0 && method.ReturnType.IsDownCastableTo(col.ValueType))
            .BestMatch
            (
              col.Name,
              method => method.Name,
              StringCompareOptions.SkipParenthesized 
                | StringCompareOptions.SkipWhiteSpaceCodePoints
                | StringCompareOptions.SkipDifferentWordExtensionCodePoints
                | StringCompareOptions.SkipDifferentSpecialCharactorCodePoints
            )
        )
        .Where(pair =>
        {
          var value = pair.Key;
          return !value.Key.IsAbsolutelyDifferent && pair.Key.Value != null;
        })
        .SelectKeys(pair => pair.Value.ToDynamicDelegate<Func<T, object>>())
        .ToArray();

      // Writes each matched part into rec and returns null, so ColumnSelectorFunc.FromValueCore
      // also runs the base write for the composite column itself.
      return
        (value, rec) =>
        {
          foreach (var colparser in pairs)
          {
            colparser.Value.FromValueBase(colparser.Key(value), rec);
          }
          return null;
        };
    }

    /// <summary>
    /// Expression counterpart of the five-argument MakeSelectorCore. Only property setters that
    /// take one argument are used for initialization.
    /// </summary>
    static System.Linq.Expressions.Expression MakeExpressionCore
    (
      System.Linq.Expressions.Expression [] args,
      System.Reflection.MethodBase selectMethod,
      IDictionary<System.Reflection.PropertyInfo, System.Linq.Expressions.Expression> initializing,
      System.Type type,
      string name
    )
    {
      if (selectMethod is System.Reflection.MethodInfo)
      {
        // A static factory's result cannot take member bindings, so it is assigned to a variable
        // and the setters are called on it. The block then yields the variable.
        var created = System.Linq.Expressions.Expression.Variable(type);
        System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Call(selectMethod as System.Reflection.MethodInfo, args);
        var inis = initializing
          .SelectKeys(prop => prop.GetSetMethod())
          .Where(ini => ini.Key != null && ini.Key.GetParameters().Length == 1)
          .Select(ini => (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Call(created, ini.Key, ini.Value))
          .ConcatInFirst((System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Assign(created, body))
          .ToArray();
        
        // The first entry is always the assignment, so more than one entry means at least one
        // setter call; otherwise the plain call is returned without the variable.
        if (inis.Length > 1)
        {
          body = System.Linq.Expressions.Expression.Block
            (
              new[] { created },
              inis.Concat(new System.Linq.Expressions.Expression[] { created })
            );
        }

        return body;
      }
      else
      {
        // A constructor result takes the setters as member bindings, giving new T(args) { Prop =
        // value }.
        var body = System.Linq.Expressions.Expression.New(selectMethod as System.Reflection.ConstructorInfo, args);
        var inis = initializing
            .SelectKeys(prop => prop.GetSetMethod())
            .Where(ini => ini.Key != null && ini.Key.GetParameters().Length == 1)
            .Select(ini => System.Linq.Expressions.Expression.Bind(ini.Key, ini.Value))
            .ToArray();

        if (inis.Length > 0)
        {
          return System.Linq.Expressions.Expression.MemberInit(body, inis);
        }

        return body;
      }
    }

    #pragma warning restore CS0219
    #endregion version 1

    #region version 3
    /// <summary>
    /// Adds a raw text column labelled with the spreadsheet-style label of its index, with an empty
    /// string as default.
    /// </summary>
    public ColumnSelector<string> Add()
    {
      var selector = this.Add(index => new ColumnSelector<string>(index, index.ToExcelColumnLabel().ToDataHead(typeof(string)), this, ""));
      return selector;
    }

    /// <summary>
    /// The value is stored as the selector's default, and ColumnSelectorConst returns that default
    /// for every record. Each call adds a new column, even for a value that was added before.
    /// </summary>
    public ColumnSelector<T> AddConstant<T>(T value)
    {
      var label = "const " + value.ToString();
      var selector = this.Add(index => (new ColumnSelectorConst<T>(index, label.ToDataHead(typeof(T)), this, value)));
      return selector;
    }

    public ColumnSelector<T> Add<T>(Data.IDataHead head, T @default)
    {
      var selector = this.Add(index => new ColumnSelector<T>(index, head, this, @default));
      return selector;
    }

    /// <summary>
    /// A non-null default must inherit the header's value type, and a null default becomes
    /// OperationInfo.InvalidObject for that type. The call is then routed to Add&lt;T&gt; with T
    /// taken from head.ValueType.
    /// </summary>
    public ColumnSelector Add(Data.IDataHead head, object @default = null)
    {
      Checker.ArgumentNotNull(head);
      Checker.ArgumentTrue(@default == null || @default.GetType().Inherits(head.ValueType));
      @default = @default ?? OperationInfo.InvalidObject(head.ValueType);

      return ModuleInfo.InvokeInstanceMethod<ColumnSelector>(() => this.Add<object>(head, @default), head.ValueType, head, @default);
    }

    /// <summary>
    /// Finds a column for label and adapts it to T. A missing column fails the Checker test with
    /// the label in the message, unless allowNullSelector is true, in which case null is returned.
    /// </summary>
    public ColumnSelector<T> GetSelector<T>(object label, T @default, bool allowNullSelector = false)
    {
      var selector = this.GetSelectorCore<T>(label, @default);
      Checker.ArgumentTrue(allowNullSelector || selector != null, 
        "There is no label of '" + label.ToString() + "'." );

      if (selector == null)
      {
        return null;
      }

      return selector.ChangeDefault(@default);
    }

    private ColumnSelector<T> GetSelectorCore<T>(object label, T @default)
    {
      Checker.ArgumentNotNull(label, 2);

      var result = TypeInference.TypeSwitch
        (
          this
            .MatchOf
              (
                label,
                typeof(T), 
                TypeMatchingOptions.DownCastable
                  | TypeMatchingOptions.DownConvertable
                  | TypeMatchingOptions.AllowText
              )
            .Cash(),
          (ColumnSelector<T>)null
        )
        .Case<ColumnSelector<T>>(TypeInference.ReturnAs<ColumnSelector<T>>)
        .Case<ColumnSelector<string>>(col =>
        {
          return col.Select
            (
              text => OperationInfoConverter.To(text ?? "", @default, null)
            );
        })
        .Case<ColumnSelector>(col =>
        {
          if (typeof(T) == typeof(string))
          {
            return col.Select<string>(text => text.ToString()) as ColumnSelector<T>;
          }

          if (col.ValueType.IsDownCastableTo(typeof(T)))
          {
            return col.Select(item => (T)item);
          }

          return null;
        })
        .Result;

      return result;
    }

    /// <summary>
    /// A null name becomes an empty header name.
    /// </summary>
    public ColumnSelector<T> AddSelector<T>(string name, T output, int maxNest = 2)
    {
      var selector = this.AddSelector((name ?? "").ToDataHead(typeof(T)), output, maxNest);
      return selector;
    }

    /// <summary>
    /// Adds an output column for T and, below it, one dotted sub-column per property down to
    /// maxNest levels, so writing a value also writes its parts. For a type Point with int
    /// properties X and Y and the name "p", this adds "p", then "p.X" and "p.Y".
    /// </summary>
    public ColumnSelector<T> AddSelector<T>(Data.IDataHead head, T output, int maxNest = 2)
    {
      Checker.ArgumentNotNull(head);

      var minus_selector = head
        .GetOtherHeaders()
        ?.Where(pair => pair.Key == Data.DataHead.Keys.ExceptionText)
        .SelectKey()
        .FirstOrDefault("");

      // minus_bases starts as null and is filled after the parent exists, because sub-columns are
      // named after it. The setter lambda captures the variable, so a later write sees the filled
      // array.
      var minus_bases = AddSelectorCore(-1);
      var selector = AddSelectorCore<T>
      (
        head, 
        (v, rec) =>
        {
          foreach (var colset in minus_bases)
          {
            colset.Value.FromValueBase(colset.Key(v), rec);
          }
        }
      );

      minus_bases = AddSelectorCore(selector, maxNest - 1, Enumerable.Empty<System.Reflection.PropertyInfo>());

      return selector;
    }

    /// <summary>
    /// Returns null for a negative length, which serves as the placeholder before the real array
    /// exists; otherwise returns an array of empty pairs to fill.
    /// </summary>
    private static KeyValuePair<Func<object, object>, ColumnSelector> [] AddSelectorCore(int length)
    {
      if (length < 0)
      {
        return null;
      }

      return new KeyValuePair<Func<object, object>, ColumnSelector>[length];
    }

    /// <summary>
    /// Adds a sub-column named parent name + "." + property name for each non-indexer property of
    /// ctor's value type not already on the path, and pairs it with the property getter. Each
    /// sub-column recurses with maxNest - 1 and the property added to upperProperties, so one
    /// PropertyInfo never repeats along a path. Below zero, an empty array ends the recursion.
    /// </summary>
    private KeyValuePair<Func<object, object>, ColumnSelector> [] AddSelectorCore(ColumnSelector ctor, int maxNest, IEnumerable<System.Reflection.PropertyInfo> upperProperties)
    {
      if (maxNest < 0)
      {
        return AddSelectorCore(0);
      }

      var properties = ctor.ValueType
        .GetProperties()
        .Where(prop => prop.GetIndexParameters().Length == 0)
        .Select(prop => prop.ToDynamicDelegate())
        .Where(prop => !upperProperties.Contains(prop.Info))
        .ToArray();

      var bases = AddSelectorCore(properties.Length);
      for (int i = 0; i < bases.Length; i++)
      {
        var minus_bases = AddSelectorCore(-1);
        var property = properties[i];
        // Each sub-column's setter writes its own children first, using the same
        // capture-then-assign pattern as AddSelector.
        var property_selector = this.AddSelectorCore
        (
          (ctor.Name + "." + property.Info.Name).ToDataHead(property.Info.PropertyType, new KeyValuePair<string, string> [0]), 
          (v, rec) =>
          {
            foreach (var colset in minus_bases)
            {
              colset.Value.FromValueBase(colset.Key(v), rec);
            }
          }
        );

        // The key reads this property from the parent value, and the value is the sub-column that
        // receives it.
        bases[i] = ((Func<object, object>)property.Get).Cash().WithValue(property_selector);
        
        minus_bases = AddSelectorCore
        (
          property_selector, 
          maxNest - 1, 
          upperProperties.ConcatItem(property.Info)
        );
      }

      return bases;
    }

    /// <summary>
    /// Routes to AddSelectorCore&lt;T&gt; with T taken from head.ValueType.
    /// </summary>
    private ColumnSelector AddSelectorCore(Data.IDataHead head, Action<object, IList<string>> setter)
    {
      var result = ModuleInfo.InvokeInstanceMethod<ColumnSelector>
      (
        () => this.AddSelectorCore<object>(head, setter),
        head.ValueType,
        head,
        setter
      );

      return result;
    }

    /// <summary>
    /// Creates a write-oriented column: reading always yields
    /// OperationInfo.ConstInvalid&lt;T&gt;(). Writing first runs setter for the children, then
    /// stores the value, formatted with OperationInfo.OutputFormat for T, at this column's index,
    /// so record must already have that slot.
    /// </summary>
    private ColumnSelector<T> AddSelectorCore<T>(Data.IDataHead head, Action<object, IList<string>> setter)
    {
      var format = OperationInfo.OutputFormat(typeof(T));
      var @default = OperationInfo.ConstInvalid<T>();
      var selector_func = this.Add
        (
          index => new ColumnSelectorFunc<T>
          (
            index,
            head,
            this,
            @default,
            _ => @default,
            (v, list) =>
            {
              setter(v, list);
              return list[index] = v.ToString(format);
            }
          )
        );

      return selector_func;
    }

    /// <summary>
    /// General function column: selector reads the value from a record, and setter, when given and
    /// returning non-null, replaces the base write.
    /// </summary>
    public ColumnSelector<T> AddSelector<T>
    (
      Data.IDataHead head,
      Func<IEnumerable<string>, T> selector,
      T @default = default(T),
      Func<T, IList<string>, string> setter = null
    )
    {
      Checker.ArgumentNotNull(head);
      Checker.ArgumentNotNull(selector);
      
      var selector_func = this.Add(index => new ColumnSelectorFunc<T>(index, head, this, @default, selector, setter));
      return selector_func;
    }

    /// <summary>
    /// Each label is either a numeric literal, which becomes a constant column, or a name looked up
    /// as an int column; a null label or one that matches nothing becomes constant 0. With hour "H"
    /// and minute "15", hours come from column H, minutes are 15 and the other parts are 0. Every
    /// constant adds a column to the set.
    /// </summary>
    public ColumnSelector<System.TimeSpan> MakeSelectorTimeSpan
    (
      string day = null,
      string hour = null,
      string minute = null,
      string second = null,
      string miliSecond = null
    )
    {
      var selectors_src = new string [] { day, hour, minute, second, miliSecond };
      var selectors = selectors_src
        .Select
        (
          label =>
          {
            if (label != null)
            {
              // The pattern takes an optional sign, digits, an optional fraction and an optional
              // exponent, so "1.5" and "2e3" also count as literals and are converted with To<int>
              // and fallback 0.
              if (label.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)", RegexOptions.None))
              {
                return this.AddConstant(label.To<int>(0));
              }

              var col = this.MatchOf<ColumnSelector<int>>(label, typeof(int));
              if (col != null)
              {
                return col;
              }
            }
            return this.AddConstant(0);
          }
        )
        .ToArray();

      // Values go to the TimeSpan constructor taking days, hours, minutes, seconds and
      // milliseconds, with TimeSpan.MinValue as the default.
      return this.AddSelector
        (
          "time".ToDataHead(typeof(System.TimeSpan)), 
          rec => new System.TimeSpan
          (
            selectors[0].ToValue(rec),
            selectors[1].ToValue(rec),
            selectors[2].ToValue(rec),
            selectors[3].ToValue(rec),
            selectors[4].ToValue(rec)
          ), 
          System.TimeSpan.MinValue
        );
    }

    /// <summary>
    /// Year, month and day are resolved as in MakeSelectorTimeSpan, and a time-of-day selector
    /// built without days is added to the date. A part that resolves to constant 0 makes the
    /// DateTime constructor throw when a record is read, since year, month and day must each be at
    /// least 1.
    /// </summary>
    public ColumnSelector<System.DateTime> MakeSelectorDateTime
    (
      string year,
      string month,
      string day,
      string hour = null,
      string minute = null,
      string second = null,
      string miliSecond = null
    )
    {
      var selectors_src = new string [] { year, month, day };
      var selectors = selectors_src
        .Select
        (
          label =>
          {
            if (label != null)
            {
              if (label.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)", RegexOptions.None))
              {
                return this.AddConstant(label.To<int>(0));
              }

              var col = this.MatchOf<ColumnSelector<int>>(label, typeof(int));
              if (col != null)
              {
                return col;
              }
            }
            return this.AddConstant(0);
          }
        )
        .ToArray();

      var time_selector = this.MakeSelectorTimeSpan(null, hour, minute, second, miliSecond);
      return this.AddSelector
        (
          "date".ToDataHead(typeof(System.DateTime)), 
          rec => new System.DateTime
          (
            selectors[0].ToValue(rec),
            selectors[1].ToValue(rec),
            selectors[2].ToValue(rec)
          ).Add(time_selector.ToValue(rec)),
          System.DateTime.MinValue
        );
    }
    #endregion version 3

    /// <summary>
    /// Keeps a fixed value in the default slot and returns it whatever the record holds.
    /// </summary>
    private class ColumnSelectorConst<T> : ColumnSelector<T>
    {
      internal ColumnSelectorConst(int index, Data.IDataHead head, RecordSelector owner, T @default) : base(index, head, owner, @default) { }

      protected sealed override T ToValueCore(IEnumerable<string> record, T @default)
      {
        return @default;
      }
    }

    /// <summary>
    /// Column whose reading, and optionally writing, are delegated to functions supplied at
    /// construction.
    /// </summary>
    private class ColumnSelectorFunc<T> : ColumnSelector<T>
    {
      private readonly Func<IEnumerable<string>, T> _selector;
      private readonly Func<T, IList<string>, string> _setter;

      internal ColumnSelectorFunc(int index, Data.IDataHead head, RecordSelector owner, T @default, Func<IEnumerable<string>, T> selector, Func<T, IList<string>, string> setter) : base(index, head, owner, @default) 
      {
        Checker.ArgumentNotNull(selector);

        this._selector = selector;
        this._setter = setter;
      }

      protected sealed override T ToValueCore(IEnumerable<string> record, T @default)
      {
        return _selector(record);
      }

      /// <summary>
      /// A missing setter, or one that returns null, falls back to the base write.
      /// </summary>
      protected sealed override string FromValueCore(T value, IList<string> record)
      {
        var result = _setter != null ? _setter(value, record) : null;
        if (result == null)
        {
          result = base.FromValueCore(value, record);
        }

        return result;
      }
    }
  }
}
