/*
 * Public fields, so XmlSerializer can save them and OptionWindow can list them by reflection;
 * these defaults are also what a failed load gives.
 */
namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// プラグインの設定
  /// </summary>
  public class ConfigData {
    public string CSVFile = "";
    public string DicFile = "";
    public string VoicePreset = "";
    public float Speed = 1;
    public float Pitch = 1;
    public float Accent = 1;
    public float Volume = 1;
    public bool NoSettings = false;
    public bool FixEnglish = false;
    public bool DebugMode = false;
    public string FixLastword = "";
  }
}
