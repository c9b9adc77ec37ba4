/// <summary>元号情報の共有インスタンスを保持します。</summary>
internal class EraHolder
{
    /// <summary>
    /// Created once, when EraHolder is first used, and shared by every reader.
    /// </summary>
    public static readonly EraData Eras = new EraData();
}
