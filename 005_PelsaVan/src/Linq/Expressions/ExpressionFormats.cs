namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 式を文字列で表すときの書式を表します。
    /// </summary>
    public enum ExpressionFormats
    {
        /// <summary>読むための数式。名前空間と型変換を省きます。</summary>
        None = 0,
        /// <summary>そのままコンパイルできる C# のコード。型は global:: 付きの名前で、型変換も書きます。</summary>
        CSharpExecution = 1,
    }
}
