using System;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 行列に演算操作が行える部分を示します。
    /// </summary>
    /// <typeparam name="TMatrix">自身の型。</typeparam>
    /// <typeparam name="TTranspose">転置行列の型。</typeparam>
    /// <typeparam name="TISquare"><see cref="Dim1"/>正方行列の型。</typeparam>
    /// <typeparam name="TJSquare"><see cref="Dim2"/>正方行列の型。</typeparam>
    /// <typeparam name="T">要素の型。</typeparam>
    /// <typeparam name="TI"><see cref="Dim1"/>の次元の型。</typeparam>
    /// <typeparam name="TJ"><see cref="Dim2"/>の次元の型。</typeparam>
    public interface IMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ> 
        : INumbers<TMatrix, T>, IMatrix<T>
        where TMatrix : IMatrix<TMatrix, TTranspose, TISquare, TJSquare, T, TI, TJ>
        where TTranspose : IMatrix<TTranspose, TMatrix, TJSquare, TISquare, T, TJ, TI>
        where TISquare : IMatrixSquare<TISquare, T, TI>
        where TJSquare : IMatrixSquare<TJSquare, T, TJ>
    {
        /// <summary>
        /// The result type has Dim1 and Dim2 swapped. The constraint on TTranspose requires its own
        /// transpose type to be TMatrix again.
        /// </summary>
        TTranspose Transpose();
        /// <summary>
        /// <see cref="Dim1"/>正方行列と乗算します。
        /// </summary>
        TISquare MultiplyMatrix(TTranspose value);
        /// <summary>
        /// <see cref="Dim2"/>正方行列と乗算します。
        /// </summary>
        TMatrix MultiplyMatrixSquare(TJSquare value);
    }

    /// <summary>
    /// 要素ごとに演算操作が行える数値群を示します。
    /// </summary>
    /// <typeparam name="TNumbers">自身の型。</typeparam>
    /// <typeparam name="T">要素の型。</typeparam>
    public interface INumbers<TNumbers, T> : INumeric<TNumbers>, IComparable<TNumbers>, IEquatable<TNumbers>
        where TNumbers : INumbers<TNumbers, T>
    {
        /// <summary>
        /// Applies calc to every element and returns a new value of the same matrix type.
        /// </summary>
        TNumbers Calculate(Func<T, T> calc);
        /// <summary>
        /// Combines elements of this and b pairwise. Both are the same type, so their dimensions
        /// are fixed by the type.
        /// </summary>
        TNumbers Calculate(TNumbers b, Func<T, T, T> calc);
        TNumbers Calculate(TNumbers b, TNumbers c, Func<T, T, T, T> calc);
    }

    /// <summary>
    /// <see cref="TSquare"/>に演算操作が行える部分を示します。
    /// </summary>
    /// <typeparam name="TSquare">自身の型。</typeparam>
    /// <typeparam name="T">要素の型。</typeparam>
    /// <typeparam name="TI">直交する方向の次元の型。</typeparam>
    public interface IMatrixSquare<TSquare, T, TI> : IMatrix<TSquare, TSquare, TSquare, TSquare, T, TI, TI>
        where TSquare : IMatrixSquare<TSquare, T, TI>
    {
        /// <summary>
        /// Defined only for square matrices, because IMatrixSquare fixes both dimensions to TI.
        /// </summary>
        T Determinant();
        /// <summary>
        /// Returns the same square type. A square matrix is its own transpose and square type.
        /// </summary>
        TSquare Inverse();
    }

    /// <summary>
    /// <see cref="IMatrix<T>"/>に要素設定ができる部分を示します。
    /// </summary>
    /// <typeparam name="T">要素の型。</typeparam>
    public interface IMatrixSetter<in T> : IMatrix, IKeyValueSetter<Indexes2, T>, IAssignable<IMatrix<T>>
    {
        /// <summary>
        /// Hides the read-only indexer of IMatrix&lt;T&gt; with a write-only one. Callers holding
        /// only a setter cannot read elements back.
        /// </summary>
        new T this[int i, int j] { set; }
    }

    /// <summary>
    /// <see cref="IIOMatrix<T>"/></see>作業実施に必要な部分を示します。
    /// </summary>
    /// <typeparam name="T">要素の型。</typeparam>
    public interface IIOMatrix<T> : IMatrix<T>, IMatrixSetter<T>, IIOKeyValueCollection<Indexes2, T>, IComposite<IDictionary<Indexes2, T>>
    {
        /// <summary>
        /// Redeclares the indexer as read-write so that it resolves the ambiguity between the
        /// getter and setter bases.
        /// </summary>
        new T this[int i, int j] { get; set; }
    }

    /// <summary>
    /// <see cref="IMatrix"/>に要素操作が行える部分を示します。
    /// </summary>
    /// <typeparam name="T">要素の型。</typeparam>
    public interface IMatrix<out T> : IMatrix, 
        IKeyValueCollection<Indexes2, T>,
        IEnumerable<T>
    {
        /// <summary>
        /// T is covariant, so only reading is allowed here.
        /// </summary>
        new T this[int i, int j] { get; }
    }

    /// <summary>
    /// 最低限行列に必要な部分を示します。
    /// </summary>
    public interface IMatrix : IKeyCollection<Indexes2>, IDimension, IEnumerable
    {
        /// <summary>
        /// <see cref="Dim1"/>の次元を取得します。
        /// </summary>
        int DimI { get; }
        /// <summary>
        /// <see cref="Dim2"/>の次元を取得します。
        /// </summary>
        int DimJ { get; }
    }

    /// <summary>
    /// Chooses how values are copied between matrices. Cross and Pipe swap i and j, and Constant
    /// writes one value everywhere.
    /// </summary>
    public enum ValuesAssignType
    {
        /// ジェネリックタイプの大きい物を採用します,[ Other[ i, j] = Other[ j, i] ]
        Original,
        /// 左辺の物を右辺に適応, [ Other[ i, j] = Value ]
        Cash,
        /// 左辺の物を右辺の行列に逆転して適応, [ Other[ i, j] = Value[ j, i] ]
        Cross,
        /// 出力値の適応, [ Other[ j, i] = Value ]
        Pipe,
        /// 一定の値、[Other[ i, j] = Const]
        Constant,
    }

    /// <summary>
    /// 逆行列を求める方式を示します。
    /// </summary>
    public enum MatrixInverseMethod
    {
        /// ガウスジョルダン法、処理数序盤に注目した挙動、基本は処理数に影響を及ぼさない.
        GaussJordan = 0b000,
        /// ガウスの消去法、処理数終盤に注目した挙動.
        GaussElimination = 0b00_0001,
        /// <summary>
        /// The low two bits and bit 4 (16) pick the method. PivotSquare (4) and AllowBaseChange
        /// (8) sit on separate bits, so they can be OR-ed onto a method.
        /// </summary>
        LUDecomposition = 0b00_0010,
        /// 単位行列と同列に作業する方式、次元*2
        InverseMethod = 0b1_0011,
        /// 直交化(QR分解)による方式、ピボット交換なし.
        QR = 0b1_0000,
        /// LDU分解による方式、従属な行と列を末尾へ送り、独立な添字を pivotx の先頭に記録.
        LDUIndex = 0b1_0001,
        /// 枢軸判定に逆風する方式
        PivotSquare = 0b100,
        /// 変形方式への変更の許可/変更を要請しない
        AllowBaseChange = 0b1000,
    }
}
