/*
 * Reads and writes ConfigData as XML in a file next to the plugin assembly. Load and Save log
 * errors instead of throwing, and a failed Load leaves default settings in Data.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// 設定ファイル（DLL と同じフォルダ）の読み書き
  /// </summary>
  public class ConfigManager {
    private string mPath;
    private XmlSerializer mSerializer = new XmlSerializer(typeof(ConfigData));

    public ConfigData Data { get; private set; } = new ConfigData();

    public ConfigManager(string fileName) {
      // The path is fixed once from the assembly's folder, so it does not depend on the working
      // directory.
      mPath = Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), fileName);
    }

    /// <summary>
    /// name only labels the log message.
    /// </summary>
    public void Load(string name) {
      try {
        using (var sr = new StreamReader(mPath)) {
          Data = (ConfigData)mSerializer.Deserialize(sr);
        }
      }
      catch (Exception ex) {
        // A missing file and broken XML alike give a fresh default object, never a partly read
        // one.
        Data = new ConfigData();
        YukarinetteLogger.Instance.Debug("[info]設定を初期値にしました " + name + ":" + ex.Message);
      }
    }

    public void Save(string name) {
      try {
        using (var sw = new StreamWriter(mPath)) {
          mSerializer.Serialize(sw, Data);
        }
      }
      catch (Exception ex) {
        YukarinetteLogger.Instance.Debug("[ERROR] 設定保存失敗 " + name + ":" + ex.Message);
      }
    }
  }
}
