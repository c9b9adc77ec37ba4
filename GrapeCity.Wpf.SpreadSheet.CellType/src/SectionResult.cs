/// <summary>構成セクション ハンドラーが生成した情報と、その署名を保持します。</summary>
internal class SectionResult
{
    private object _value;
    private object _sign;

    /// <summary><see cref="SectionResult"/> クラスの新しいインスタンスを初期化します。</summary>
    /// <param name="sign"><see cref="Sign"/> を参照してください。</param>
    /// <param name="value"><see cref="Payload"/> を参照してください。</param>
    public SectionResult(object sign, object value)
    {
        _sign = sign;
        _value = value;
    }

    /// <summary>セクション ハンドラーが生成したオブジェクトを取得します。</summary>
    /// <value>セクション ハンドラーが生成したオブジェクト。</value>
    public object Payload { get { return _value; } }

    /// <summary><see cref="Payload"/> の利用先を表す署名を取得します。</summary>
    /// <value>このクラスのインスタンスが使用される旨の署名。</value>
    public object Sign { get { return _sign; } }
}
