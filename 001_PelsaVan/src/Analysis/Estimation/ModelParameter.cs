/*
 * Describes one estimation-model parameter by its name, type, usage and a de-duplicated set of
 * coefficient target heads, and validates it on construction and again after deserialization. New
 * instances made by FromName, FromCopy, Combine and the value wrappers all pass through the main
 * constructor, which keeps usage consistent with whether targets exist. Equality and hashing look
 * only at name, type and usage. This lets Distinct group parameters that differ only in their
 * targets and fold each group with Combine into one parameter holding all of their targets.
 * ToValue pairs a parameter's description with a value source: a getter for read-only access, or
 * an array slot for read-write access.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Reflection;

#endregion //Using Directives

namespace PelsaVan.Analysis.Estimation {
	[Serializable]
	public class ModelParameter : PelsaVanCore.ElementValue<IModelParameter>, IModelParameter , IEquatable<IModelParameter> , IDeserializationCallback , IEqualityComparer<IModelParameter> {

		#region Field & Propaty
		private readonly String _name;
		private readonly Type _type;
		private readonly ParameterUsage _usage;
		/// <summary>
		/// Distinct target heads; whether coefficient usage is kept depends on whether this set has
		/// any columns.
		/// </summary>
		private readonly DataHeadSet _targets;

		#endregion

		/// <summary>
		/// Usage is tied to the targets. When IsCoefficient reports true but there are no target
		/// columns, the usage becomes None outright. When there are targets but usage isn't a
		/// coefficient, it becomes exactly Coefficient, dropping any other flags. CheckState then
		/// rejects a null or empty name, a null type or a null target.
		/// </summary>
		private ModelParameter( String name , Type type , IEnumerable<IDataHead> targets , ParameterUsage usage ) {
			_name = name;
			_type = type;
            _usage = usage;
            _targets = DataHead.Distinct( targets );

            if( ( this._targets.ColumnCount == 0 ) && this._usage.IsCoefficient() ) {
                this._usage = ParameterUsage.None;
            }else if( ( this._targets.ColumnCount > 0 ) && !this._usage.IsCoefficient() ) {
                this._usage = ParameterUsage.Coefficient;
            }

            this.CheckState();
		}


        /// <summary>
        /// ANDs the source usage with usageMask. The main constructor then normalizes that usage
        /// against the source's targets and de-duplicates them again.
        /// </summary>
        private ModelParameter( IModelParameter @base , ParameterUsage usageMask = ParameterUsage.Any ) :
            this( @base.Name , @base.ParameterType , @base.CoefficientTargets , @base.Usage & usageMask ) {
        }

		/// <summary>
		/// Leaves every field null and skips CheckState. Distinct uses such an instance only as the
		/// IEqualityComparer for grouping, and those interface methods read their arguments rather
		/// than this object's fields.
		/// </summary>
		private ModelParameter() {
			_name = null;
			_type = null;
			_usage = ParameterUsage.None;
			_targets = null;
		}

		public String Name { get { return _name; } }
		public Type ParameterType { get { return _type; } }
		public ParameterUsage Usage { get { return _usage; } }
		public IEnumerable<IDataHead> CoefficientTargets { get { return _targets; } }


        /// <summary>
        /// Merges two descriptions of the same parameter. A null side, or the same reference twice,
        /// returns the other argument unchanged. Otherwise name, type and usage must match, and the
        /// result holds both target lists, de-duplicated by the constructor; for example, targets
        /// {h1} and {h1,h2} combine to {h1,h2}.
        /// </summary>
        public static IModelParameter Combine( IModelParameter x , IModelParameter y ) {
            if( x == null || Object.ReferenceEquals( x , y ) ) {
                return y;
            } else if( y == null ) {
                return x;
            }

            Checker.ArgumentTrue( x.Name == y.Name );
            Checker.ArgumentTrue( x.ParameterType == y.ParameterType );
            Checker.ArgumentTrue( x.Usage == y.Usage );

            var result = new ModelParameter(
                x.Name , x.ParameterType ,
                x.CoefficientTargets.Concat( y.CoefficientTargets ) ,
                x.Usage );

            return result;
        }

        #region IEquatable

        /// <summary>
        /// Null equals only null. Targets are ignored, so two parameters that differ only in
        /// coefficient targets compare equal here.
        /// </summary>
        public static Boolean Equals( IModelParameter x , IModelParameter y ) {
            if( x == null ) {
                return ( y == null );
            } else if( y == null ) {
                return false;
            }

            var result = ( x.Name == y.Name )
                        && ( x.ParameterType == y.ParameterType )
                        && ( x.Usage == y.Usage );
            return result;
        }

        public sealed override Boolean Equals( IModelParameter other ) {
            var result = EstimationExtensions.Equals( this , other );
            return result;
        }

        public sealed override Int32 GetHashCode() {
            // Combines the same three fields the static Equals compares, so equal parameters get
            // equal hash codes.
            var result = _name.GetHashCode() ^ _type.GetHashCode() ^ _usage.GetHashCode();
            return result;
        }

        Boolean IEqualityComparer<IModelParameter>.Equals( IModelParameter x , IModelParameter y ) {
            return Equals( x , y );
        }

        Int32 IEqualityComparer<IModelParameter>.GetHashCode( IModelParameter obj ) {
            // A null parameter hashes to 0, consistent with the static Equals treating two nulls
            // as equal.
            if( obj == null ) {
                return 0;
            }
            var result = obj.Name.GetHashCode() ^ obj.ParameterType.GetHashCode() ^ obj.Usage.GetHashCode();
            return result;
        }

        /// <summary>
        /// Optionally keeps only parameters whose ParameterType inherits type. It then groups the
        /// rest through a comparer instance that matches on name, type and usage, and folds each
        /// group with Combine. The result is read-only, with each name-type-usage triple appearing
        /// once and all of its targets merged.
        /// </summary>
        public static ReadOnlyCollection<ModelParameter> Distinct( IEnumerable<IModelParameter> parameters , Type type = null ) {
            parameters = parameters ?? parameters.ToEmpty();

            if( type != null ) {
                parameters = parameters.Where( param => param.ParameterType.Inherits( type ) );
            }

            parameters = parameters.Where().ToArrayCast();

            var result = parameters
                .GroupBy( TypeInference.ReturnAs<IModelParameter> , new ModelParameter() )
                .Where( group => group.Any() )
                .Select( group => group.Aggregate( ModelParameter.Combine ).ToModelParameter() )
                .ToArray()
                .ToReadOnlyCollection();

            return result;
        }
        #endregion IEquatable

        public sealed override String ToString() {
			return _name + ":" + _usage;
        }

        /// <summary>
        /// Validation shared by construction and deserialization: the name must be non-null and
        /// non-empty, type and targets must be non-null, and no target may be null.
        /// </summary>
        private void CheckState() {
			Checker.NotNull( _name , 3 );
			Checker.ArgumentTrue( _name.Length > 0 , 3 );
			Checker.NotNull( _type , 3 );
			Checker.NotNull( _targets , 3 );
			Checker.ArgumentTrue( _targets.All( target => target != null ) , 3 );
        }

        /// <summary>
        /// Deserialization does not run constructors, so the restored fields are checked here
        /// instead.
        /// </summary>
        void IDeserializationCallback.OnDeserialization( Object sender ) {
			CheckState();
        }


        /// <summary>
        /// An object whose exact type is ModelParameter is returned as the same instance. Any other
        /// implementation, including the nested value wrappers, is rebuilt into a new plain
        /// ModelParameter through the copy constructor.
        /// </summary>
        public static ModelParameter FromCopy( IModelParameter copy ) {
            Checker.ArgumentNotNull( copy );

            if( copy.GetType() == typeof( ModelParameter ) ) {
                return ( ModelParameter )copy;
            } else {
                return new ModelParameter( copy );
            }
        }

        public static ModelParameter FromName( String name , Type type , ParameterUsage usage , IEnumerable<IDataHead> targets = null ) {
            return new ModelParameter( name , type , targets , usage );
        }


		/// <summary>
		/// T must inherit the parameter type. The returned object calls the getter on every read
		/// and refuses writes.
		/// </summary>
		public IModelParameterValue<T> ToValue<T>( Func<T> getter ) {
			Checker.ArgumentNotNull( getter );
			Checker.ArgumentTrue( typeof( T ).Inherits( this.ParameterType ) );

			return new ReadOnlyModelParameter< T >( this , getter );
		}

		/// <summary>
		/// Only the index is checked, against the array bounds. The returned object reads and
		/// writes that array slot directly, so changes made through the array and through Value are
		/// seen by each other.
		/// </summary>
		public IModelParameterValue<T> ToValue<T>( T[] array , Int32 index ) {
			Checker.ArgumentNotNull( array );
			Checker.ArgumentTrue( 0 <= index && index < array.Length );

			return new IndexedModelParameter<T>( this , array , index );
		}


		/// <summary>
		/// Each Value read calls the getter again and so reflects the source's current state;
		/// setting throws the exception built by Checker.NotSupported.
		/// </summary>
		private sealed class ReadOnlyModelParameter<T> : ModelParameter, IModelParameterValue<T> {
			private readonly Func< T > _getter;

			public ReadOnlyModelParameter( IModelParameter parameter , Func<T> getter ) : base( parameter ) {
				_getter = getter;
			}

			public T Value {
				get { return _getter.Invoke(); }
				set { throw Checker.NotSupported(); }
			}
		}

		private sealed class IndexedModelParameter<T> : ModelParameter, IModelParameterValue<T> {
			/// <summary>
			/// The caller's array itself, not a copy, so Value is a live view of one element.
			/// </summary>
			private readonly T[] _owner;
			private readonly Int32 _index;

			public IndexedModelParameter( IModelParameter parameter , T[] owner , Int32 index ) : base( parameter ) {
				_owner = owner;
				_index = index;
			}

			public T Value {
				get {
					return _owner[ _index ];
				}
				set {
					_owner[ _index ] = value;
				}
			}
		}

	}



}
