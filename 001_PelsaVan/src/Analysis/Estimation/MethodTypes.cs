/*
 * Describes minimisation strategies as combinable bit flags, distinguishes cost-minimising from
 * likelihood-maximising models, and declares the interfaces for a model function, its parameters
 * and a scalar function of one parameter value. A named method is built by OR-ing a base flag with
 * Hessian, conjugate-gradient and step-size bits. Model functions are vectors of parameter values,
 * can be copied, and expose results of subordinate minimisations.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
    [FlagsAttribute()]
    public enum MinimizeOptions
    {
        /// <summary>
        /// This is the base bit for the gradient-style methods; GeneticAlgorithm,
        /// SimulatedAnnealing and MonteCalloSimulation each use a single bit of their own without
        /// it.
        /// </summary>
        DecentMethod = 1,
        DownHillSimplex = 2,
        /// <summary>
        /// DownHillSimplex and NelderMeadMethod share the value 2, so they are the same flag and
        /// cannot be told apart at run time.
        /// </summary>
        NelderMeadMethod = 2,
        MultipleRegression = 4,

        /// <summary>
        /// Zero adds no bit, so OR-ing it in leaves a combination unchanged, and a HasFlag test on
        /// it is always true.
        /// </summary>
        SteepestDecent = 0,

        HessianDiverse = 16,

        HessianLevenbergMarquardt = 32,
        HessianBFGS = 64,
        HessianDFP = 128,

        AddFlecherReeves = 256,
        AddPolakRibierePolyak = 512,

        ScalaThresholdArmijo = 4096,
        ScalaThresholdCurry = 8192,
        /// <summary>
        /// Wolfe is both threshold bits together (4096 | 8192 = 12288), so a HasFlag check for
        /// Wolfe succeeds only when both are set.
        /// </summary>
        ScalaThresholdWolfe = ScalaThresholdArmijo | ScalaThresholdCurry,
        ScalaMultipleExp = 16384,

        GoldenSectionMethod = 32768,

        /// <summary>
        /// Because SteepestDecent is 0, this equals 1 | 4096 | 16384 = 20481, the same value as
        /// DecentMethod with the Armijo and multiple-exponent step bits.
        /// </summary>
        SteepestDecentMethod = DecentMethod | SteepestDecent | ScalaThresholdArmijo | ScalaMultipleExp,

        NewtonsMethod = DecentMethod | HessianDiverse,
        /// <summary>
        /// Newton's method using the Levenberg-Marquardt Hessian.
        /// </summary>
        NewtonsMethodLevenbergMarquardt = DecentMethod | HessianLevenbergMarquardt,
        /// <summary>
        /// BFGS and DFP share the Armijo and multiple-exponent step bits and differ only in the
        /// Hessian bit (64 or 128).
        /// </summary>
        QuasiNewtonsMethodBFGS = DecentMethod | HessianBFGS | ScalaThresholdArmijo | ScalaMultipleExp,
        QuasiNewtonsMethodDFP = DecentMethod | HessianDFP | ScalaThresholdArmijo | ScalaMultipleExp,

        ConjugateGradientMethodFlecher = DecentMethod | AddFlecherReeves,
        ConjugateGradientMethodPolak = DecentMethod | AddPolakRibierePolyak,

        GeneticAlgorithm = 65536,
        SimulatedAnnealing = 131072,
        MonteCalloSimulation = 262144,
    }

    public enum ModelEstimatingType
    {
        CostMinimization,
        LikelihoodMaximization,
    }

    public interface IModelFunction<T> : IVector<IModelParameterValue<T>>
    {
        string ModelName { get; }

        ModelEstimatingType ModelType { get; }

        int DataCount { get; }
        int ConditionDim{ get; }

        IModelFunction<T> Copy();

        IEnumerable<IMinimizationResult<T>> SubordinateResults { get; }

        T Calculate();

        void WriteInformation(IO.TableWriter tableWriter);
    }

    [Flags]
    public enum ParameterUsage : int
    {
        None = 0,
        Dummy = 1,
        Coefficient = 2,
        CoefficientWithError = 4,
        CoefficientErrorValue = 8,
        PhaseIndexDelay = 16,
        /// <summary>
        /// ValueErrorOption is 4 | 8 = 12, and Any is 1 | 2 | 12 | 16 = 31, which covers every
        /// usage bit defined here.
        /// </summary>
        ValueErrorOption = CoefficientWithError | CoefficientErrorValue,
        Any = Dummy | Coefficient | ValueErrorOption | PhaseIndexDelay,
    }

    public interface IModelParameter : IEquatable<IModelParameter>
    {
        string Name { get; }

        Type ParameterType { get; }

        ParameterUsage Usage { get; }

        IEnumerable<Data.IDataHead> CoefficientTargets { get; }
        
    }

    public interface IScalaFunction<T>
    {
        IModelParameterValue<T> Parameter { get; }
        T Calculate();
    }
}
