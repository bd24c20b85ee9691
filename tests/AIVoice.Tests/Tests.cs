using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Yukarinette.Distribution.Plugin;
using Yukarinette.Distribution.Plugin.Core;

public class ConfigManagerTests {
  [Fact]
  public void SavedSettingsLoadBackWhole() {
    var saved = new ConfigManager("roundtrip.config");
    var data = saved.Data;
    data.CSVFile = "a.csv";
    data.DicFile = "b.csv";
    data.VoicePreset = "羽ノ華（雫）_怒り";
    data.Speed = 1.5f;
    data.Pitch = 0.5f;
    data.Accent = 2;
    data.Volume = 0.25f;
    data.NoSettings = data.FixEnglish = data.DebugMode = true;
    data.FixLastword = "です";
    saved.Save("test");
    var loaded = new ConfigManager("roundtrip.config");
    loaded.Load("test");
    foreach (var field in typeof(ConfigData).GetFields()) {
      Assert.Equal(field.GetValue(data), field.GetValue(loaded.Data));
    }
  }

  [Fact]
  public void MissingOrBrokenFileGivesDefaults() {
    // Truncated XML makes Deserialize throw, which goes through the same default path as the
    // missing file.
    File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(ConfigManager).Assembly.Location), "broken.config"), "<ConfigData><Speed>2");
    foreach (var name in new[] { "missing.config", "broken.config" }) {
      var manager = new ConfigManager(name);
      manager.Load("test");
      Assert.Equal(1f, manager.Data.Speed);
      Assert.Equal("", manager.Data.CSVFile);
    }
  }
}

public class SpeechTests {
  static string Write(string name, string text) {
    var path = Path.Combine(Path.GetTempPath(), name);
    // Overwrites any earlier file with the same name, which ReadsCsvEditedBetweenSentences relies
    // on.
    File.WriteAllText(path, text, Encoding.GetEncoding("Shift_JIS"));
    return path;
  }

  //読み上げさせ、PlayEngine が聞けるまで待って、渡した JSON を返す
  static JObject Speak(UnokaShizukuManager manager, string text, ConfigData data) {
    // Temp files that already exist are excluded later, so only this sentence's file is found.
    var before = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
    var log = new StringWriter();
    // Catches YukarinetteLogger output, where failures appear as [ERROR] lines.
    Console.SetError(log);
    manager.Speech(text, data);
    for (int i = 0; ; i++) {
      // Retries every 100 ms; once i reaches 100, the filter lets SocketException through and the
      // test fails.
      try { new TcpClient("127.0.0.1", 35741).Close(); break; }
      catch (SocketException) when (i < 100) { Thread.Sleep(100); }
    }
    Assert.DoesNotContain("[ERROR]", log.ToString());
    var file = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp").Except(before).Single(f => File.ReadAllText(f).Contains("Engine1"));
    return JObject.Parse(File.ReadAllText(file));
  }

  static float[] Settings(JObject spoken) {
    return new[] { "Speed", "Pitch", "Accent", "Volume" }.Select(key => (float)spoken[key]).ToArray();
  }

  [Fact]
  public void SpeaksWithRulesDictionaryRomajiAndLastWord() {
    var data = new ConfigData {
      CSVFile = Write("rules.csv", "完全,おはよう,羽ノ華（雫）_喜び,1.2,1.5,,0.8\n一部,ありがとう,,0.9\n"),
      DicFile = Write("dic.csv", "ゆかり,ユカリ\n"),
      Accent = 1.1f, FixEnglish = true, FixLastword = "ですわ" };
    var manager = new UnokaShizukuManager("A.I.VOICE/羽ノ華（雫）");
    var first = Speak(manager, "おはよう", data);
    Assert.Equal("おはようですわ", (string)first["Text"]);
    Assert.Equal("羽ノ華（雫）_喜び", (string)first["Engine1"]);
    // The expected speed 1.5, pitch 1.2 and volume 0.8 come from the matched row, and its empty
    // column leaves Accent at the setting's 1.1.
    Assert.Equal(new[] { 1.5f, 1.2f, 1.1f, 0.8f }, Settings(first));
    var second = Speak(manager, "ゆかりさん ありがとう arigatou", data);
    // The dictionary turns ゆかり into ユカリ, FixEnglish turns arigatou into ありがとう, and FixLastword
    // goes on the end.
    Assert.Equal("ユカリさん ありがとう ありがとうですわ", (string)second["Text"]);
    Assert.Equal("羽ノ華（雫）", (string)second["Engine1"]);
    Assert.Equal(new[] { 1f, 0.9f, 1.1f, 1f }, Settings(second));
  }

  [Fact]
  public void ReadsCsvEditedBetweenSentences() {
    var data = new ConfigData { CSVFile = Write("edit.csv", "完全,テスト,,,2\n"), DicFile = Write("empty.csv", "") };
    var manager = new UnokaShizukuManager("A.I.VOICE/羽ノ華（雫）");
    Assert.Equal(2f, (float)Speak(manager, "テスト", data)["Speed"]);
    Write("edit.csv", "完全,テスト,,,3\n");
    // Moving the write time a minute ahead makes the edit show even if the file time would
    // otherwise look unchanged.
    File.SetLastWriteTime(data.CSVFile, DateTime.Now.AddMinutes(1));
    Assert.Equal(3f, (float)Speak(manager, "テスト", data)["Speed"]);
  }
}

public class RomaConvertTests {
  [Fact]
  public void TurnsRomajiIntoHiraganaAndLeavesTheRest() {
    // KYOU is lowered to kyou and gives きょう; nn in konnichiha gives ん, then "ni" gives に.
    Assert.Equal("こんにちは きって しんぶん きょう じゃあ ちゅう", RomaConvert.RomaToHira("konnichiha kitte shinbun KYOU jaa Chuu"));
    Assert.Equal("羽ノ華 1.5!", RomaConvert.RomaToHira("羽ノ華 1.5!"));
  }
}
