/*
 * Plain public fields whose order matches the columns of the rule CSV rows used in the tests.
 */
namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// キーワード判定CSVの1行
  /// </summary>
  public class CSVDataList {
    public int RunMode;
    public string Keyword;
    public string Preset;
    public float Pitch;
    public float Speed;
    public float Accent;
    public float Volume;
  }
}
