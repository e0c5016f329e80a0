/*
 * Computes weighted statistics over a set of series on top of StatisticalArrays, with one weight
 * per record. The weights live in a double[] that is also exposed as a data vector. The
 * constructor either adopts a caller's array, copies the given weights or fills them with ones,
 * and Copy clones the array so that copies can be rescaled independently. Update overrides the
 * base accumulation step: it fills averages, summed squared deviations and the upper triangle of
 * cross terms, then passes them to UpdateCovarianceToCorrelation, and it also counts the records
 * carrying positive weight. CalculateWaightedValues and CalculateWaightedCorrelation apply the
 * same weights to outside vectors, skipping NaN entries.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using PelsaVan;
using PelsaVan.Data;
using PelsaVan.ComponentModel;

#endregion //Using Directives

namespace PelsaVan.Analysis {
    /// <summary>
    /// 重みをつけ、時系列を解析する
    /// </summary>
    public sealed class StatisticalWaightedArrays : StatisticalArrays {

        #region Field

        /// <summary>
        /// Vector form of the weights, built under the caller's head or under a default head named
        /// Waight.
        /// </summary>
        private readonly IDataVector<double> _waight;
        private readonly double[] _waight_array;
		/// <summary>
		/// Number of records whose weight exceeds double.Epsilon. Each Update refreshes it, and
		/// ValidDataCount reports 0 until the first Update runs.
		/// </summary>
		private int _valid_count;

        #endregion //Field

        #region Constructor

        /// <summary>
        /// 解析する時系列(d,t)と重み(d)を指定して、初期化する
        /// </summary>
        public StatisticalWaightedArrays( IEnumerable<IDataVector<double>> parameters , IDataVector<double> waight = null ) :
            base( parameters ) {

            // A waight vector backed by a double[] is used by reference, so its weights are
            // shared; any other vector is copied, and no waight gives every record weight 1.
            _waight_array = TypeInference.TypeSwitch( TypeInference.Cash( waight ) )
                .Case<IComposite<double[]> , double[]>( cast => cast.Base )
                .Default( () => waight != null ? waight.ToArray() : TypeInference.Cash( 1d ).Repeat( DataCount ).ToArray() );

            // Keeps the caller's head when a weight vector is given; otherwise it builds a double
            // head named Waight. Either way, _waight_array supplies the values.
            _waight = ( waight ?? TypeInference.ReturnAs<IDataHead>( "Waight".ToDataHead( typeof( double ) ) ) ).ToDataVector( _waight_array );

            //配列の正当性チェック
            Checker.ArgumentTrue( _waight.Dim == DataCount );
            // Both the vector and the array must hold exactly one weight per record, DataCount
            // weights in total.
            Checker.ArgumentTrue( _waight_array != null && _waight_array.Length == DataCount );
        }

        private StatisticalWaightedArrays( StatisticalWaightedArrays copy ) :
            base( copy ) {
            // ToArray gives the copy its own weight array, so standardizing one instance leaves
            // the other's weights unchanged.
            this._waight_array = copy._waight_array.ToArray();
            this._waight = copy._waight.ToDataVector( _waight_array );
        }

        #endregion //Constructor

        #region Method

        public sealed override StatisticalValuesCore Copy() {
            return new StatisticalWaightedArrays( this );
        }

        #endregion //Method

		#region Validator

		public sealed override int ValidDataCount { get { return _valid_count; } }

		#endregion //Validator

        #region Propaty

        public double[] WaightArray { get { return _waight_array; } }

        public IDataVector<double> Waight { get { return _waight; } }

        #endregion //Propaty

        #region Setter

        /// <summary>
        /// 重みの和を(List.count)にセットする
        /// 
        /// return 標準化前の重みの和
        /// </summary>
        public double WaightStandardization() {
            //重みの標準化
            double totalWaight = 0;
            for ( int i = 0 ; i < _waight_array.Length ; i++ ) {
                totalWaight += _waight_array[ i ];
            }

            // Scales every weight by DataCount over the old total so that the weights then sum to
            // DataCount. For example, 4 records weighted {1,1,2,4} total 8, giving a factor of 0.5
            // and weights {0.5,0.5,1,2}; the method returns the old total, 8. A zero total makes
            // the factor infinite, which turns each zero weight into NaN.
            double waightStandard = DataCount / totalWaight;
            for ( int i = 0 ; i < _waight_array.Length ; i++ ) {
                _waight_array[ i ] *= waightStandard;
            }
            return totalWaight;
        }

        #endregion //Setter

        #region Update

        /// <summary>
        /// 重み付け積算
        /// </summary>
        protected override bool Update( double[] average , double[] fluctuation , double[,] correlation , ref double totalWaight ) {
            // Results are added onto the arrays passed in, so the caller must supply them zeroed.
            // totalWaight comes back through ref as the plain sum of the weights.
            _valid_count = 0;
            {
                totalWaight = 0;
                for ( int arrayIndex = 0 ; arrayIndex < _waight_array.Length ; arrayIndex++ ) {     //Correct totalWaight

                    totalWaight += _waight_array[ arrayIndex ];
					// double.Epsilon is the smallest positive double, so zero and negative weights
					// are not counted as valid.
					if( _waight_array[arrayIndex] > double.Epsilon ) {
						_valid_count++;
					}
                }
            } {
                for ( int paramIndex = 0 ; paramIndex < _arrays.Length ; paramIndex++ ) {     //Correct Average
                    for ( int arrayIndex = 0 ; arrayIndex < _arrays[ paramIndex ].Length ; arrayIndex++ ) {
                        average[ paramIndex ] += _arrays[ paramIndex ][ arrayIndex ] * _waight_array[ arrayIndex ];
                    }
                    // Weighted mean: values {2,4} with weights {1,3} give (2+12)/4 = 3.5. A zero
                    // weight total makes this NaN or infinite.
                    average[ paramIndex ] /= totalWaight;
                }
            } {
                for ( int paramIndex = 0 ; paramIndex < _arrays.Length ; paramIndex++ ) {     //Correct Fluctuation , Covariance
                    for ( int arrayIndex = 0 ; arrayIndex < _arrays[ paramIndex ].Length ; arrayIndex++ ) {

                        double temp = _arrays[ paramIndex ][ arrayIndex ] - average[ paramIndex ];
                        // Fluctuation is the weighted sum of squared deviations; it is not divided
                        // by the total weight here.
                        fluctuation[ paramIndex ] += temp * temp * _waight_array[ arrayIndex ];
                        temp *= _waight_array[ arrayIndex ];
                        // Only pairs with subsequentIndex above paramIndex are accumulated, so
                        // only the upper triangle of correlation is filled. temp already carries
                        // the weight, so each cross term is weighted exactly once.
                        for ( int subsequentIndex = paramIndex + 1 ; subsequentIndex < _arrays.Length ; subsequentIndex++ ) {
                            correlation[ paramIndex , subsequentIndex ] += temp * ( _arrays[ subsequentIndex ][ arrayIndex ] - average[ subsequentIndex ] );
                        }
                    }
                }
            }
            // Hands the accumulated sums to the base's UpdateCovarianceToCorrelation; this
            // override always returns true.
            UpdateCovarianceToCorrelation( fluctuation , correlation );
            return true;
        }

        #endregion //Update

        #region CalculateFromOther

        #region CalculateWaightedValues

        /// <summary>
        /// 'data'の重み付き平均と標準偏差を計算し、'average' , 'std'に設定する
        /// </summary>
        public void CalculateWaightedValues( IVector<double> data , out double average , out double std ) {
            Checker.ArgumentNotNull( data );

            Checker.ArgumentTrue( data.Dim > 0 );

            // Only indexes present in both the weights and the data are used, so any extra entries
            // in the longer one are ignored.
            int dimention = ( new int[] { _waight.Dim , data.Dim } ).Min();
            double totalWaight = 0;
            average = 0;
            for ( int i = 0 ; i < dimention ; i++ ) {
                double temp = data[ i ];
                // NaN entries are left out of both the weighted sum and the weight total, so they
                // don't affect the mean.
                if ( !double.IsNaN( temp ) ) {
                    average += temp * _waight[ i ];
                    totalWaight += _waight[ i ];
                }
            }
            average /= totalWaight;

            std = 0;
            for ( int i = 0 ; i < dimention ; i++ ) {
                double temp = data[ i ];
                if ( !double.IsNaN( temp ) ) {
                    temp -= average;
                    std += temp * temp * _waight[ i ];
                }
            }
            // Divides by the total weight of the entries used, not by a count minus one. For
            // example, data {1,NaN,3} with unit weights gives an average of 2, a variance of
            // (1+1)/2 = 1 and a std of 1. If every entry is NaN, both results are 0/0, which is
            // NaN.
            std /= totalWaight;
            std = Math.Sqrt( std );
        }

        #endregion //CalculateWaightedValues

        #region CalculateWaightedCorrelation

        public double CalculateWaightedCorrelation( IVector<double> data1 , IVector<double> data2 ) {
            Checker.ArgumentNotNull( data1 );
            Checker.ArgumentNotNull( data2 );

            Checker.ArgumentTrue( data1.Dim > 0 );
            Checker.ArgumentTrue( data2.Dim > 0 );

            // Uses the common prefix of the weights and both series. An index is skipped when
            // either value is NaN, so both means come from the same records.
            int dimention = ( new int[] { _waight.Dim , data1.Dim , data2.Dim } ).Min();
            double totalWaight = 0;
            double average1 = 0;
            double average2 = 0;
            for ( int i = 0 ; i < dimention ; i++ ) {
                double temp1 = data1[ i ];
                double temp2 = data2[ i ];
                if ( !double.IsNaN( temp1 ) && !double.IsNaN( temp2 ) ) {
                    average1 += temp1 * _waight[ i ];
                    average2 += temp2 * _waight[ i ];
                    totalWaight += _waight[ i ];
                }
            }
            average1 /= totalWaight;
            average2 /= totalWaight;

            double sigma = 0;
            double fluctuation1 = 0;
            double fluctuation2 = 0;
            for ( int i = 0 ; i < dimention ; i++ ) {
                double temp1 = data1[ i ];
                double temp2 = data2[ i ];
                if ( !double.IsNaN( temp1 ) && !double.IsNaN( temp2 ) ) {
                    double d1 = temp1 - average1;
                    double d2 = temp2 - average2;
                    fluctuation1 += d1 * d1 * _waight[ i ];
                    fluctuation2 += d2 * d2 * _waight[ i ];
                    sigma += d1 * d2 * _waight[ i ];
                }
            }

            // Weighted Pearson correlation; the weight total cancels, so the raw weighted sums
            // suffice. For data1 {1,2,3}, data2 {2,4,6} and unit weights, the means are 2 and 4,
            // sigma is 4 and the fluctuations are 2 and 8, giving 4/sqrt(16) = 1. A constant
            // series yields 0/0, which is NaN.
            sigma /= Math.Sqrt( fluctuation1 * fluctuation2 );
            return sigma;
        }

        #endregion //CalculateWaightedCorrelation

        #endregion //CalculateFromOther

    }
}
