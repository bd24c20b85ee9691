/*
 * Turns recognized speech into a playback request for an external A.I.VOICE player program. Each
 * call to SpeechControl first reloads two Shift_JIS files when their write time has changed: a
 * rule CSV and a replacement dictionary. It then picks the voice settings from the first rule that
 * matches the text and rewrites the text with the dictionary. The result goes to a temporary JSON
 * file. The path of that file is sent over local HTTP to a running 32- or 64-bit player, or passed
 * as the argument when the player is started. The parsed rules and dictionary are static, so every
 * instance shares them.
 */
using Speech;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Yukarinette;
using Yukarinette.Distribution.Plugin.Core;

namespace Yukarinette.Distribution.Plugin {
  public class UnokaShizukuManager : AIVoiceManager, IDisposable {
    private System.Net.Http.HttpClient netclient = null;
    /// <summary>
    /// Rebuilt by SpeechControl only when the CSV or dictionary file's write time changes, and kept
    /// between calls otherwise.
    /// </summary>
    private static List<CSVDataList> judgeDataList = new List<CSVDataList>();
    private static Dictionary<string,string> DicDataList = new Dictionary<string, string>();
    /// <summary>
    /// Last write times seen for each file; together with the loaded flags they force a read on the
    /// first call.
    /// </summary>
    private DateTime dtUpdate = new DateTime(0);
    private DateTime dtDicUpdate = new DateTime(0);
    /// <summary>
    /// Engine list filled in the constructor; it stays null if that call throws, and the bitness
    /// query in SpeechControl then throws into its catch.
    /// </summary>
    private static Speech.SpeechEngineInfo[] LibraryNames = null;
    private static string _LibraryName = "";
    private bool CSVloaded = false;
    private bool Dicloaded = false;               

    public UnokaShizukuManager(string voiceroidName)
      : base(voiceroidName) {
      // Holds the "engine/library" pair that SpeechControl splits on '/'.
      _LibraryName = voiceroidName;

      YukarinetteLogger.Instance.Debug("start.");

      try {
        LibraryNames = SpeechController.GetAllSpeechEngine(true);
      }
      catch { }
      try { 
        // These ServicePointManager and AppContext settings apply to the whole process, not just
        // this client.
        System.Net.ServicePointManager.Expect100Continue = false;
        System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        System.Net.ServicePointManager.DefaultConnectionLimit = 50;
        System.Net.ServicePointManager.MaxServicePoints = 50;
        System.AppContext.SetSwitch("System.Net.Http.UseSocketsHttpHandler", true);
        System.AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2Support", true);
      }
      catch { }

      try {
        //http client
        netclient = new System.Net.Http.HttpClient();
        netclient.DefaultRequestHeaders.ExpectContinue = false;
        // Each request uses a fresh connection, and the 10-second timeout limits how long
        // SpeechControl blocks on the player.
        netclient.DefaultRequestHeaders.ConnectionClose = true;
        netclient.Timeout = new TimeSpan(0, 0, 10);
      }
      catch { }

      YukarinetteLogger.Instance.Debug("end.");
    }

    public void Dispose()
    {
      try {
        netclient?.Dispose();
      }
      catch { }
    }
    /// <summary>
    /// 音声判定＆音声化
    /// </summary>
    protected override void SpeechControl(string text, ConfigData Data) {
      YukarinetteLogger.Instance.Debug("start. text=" + text);

      //前回の判定処理からCSV・辞書ファイルに更新があれば読み込みで上書きする
      //（ファイルサイズとかで改変すると誤爆するため時間を見る）
      var oldUpdate = dtUpdate;
      var oldDicUpdate = dtDicUpdate;
      try {
        //CSVについて
        var fileInfo = new System.IO.FileInfo(Data.CSVFile);
        try {
          dtUpdate = fileInfo.LastWriteTime;
        }
        catch (Exception) { dtUpdate = fileInfo.CreationTime; }
        if (CSVloaded == false || oldUpdate.ToFileTime() != dtUpdate.ToFileTime()) {
          judgeDataList.Clear();
          System.IO.StreamReader sr = null;
          try {
            sr = new StreamReader(Data.CSVFile, Encoding.GetEncoding("Shift_JIS"));
            while (sr.EndOfStream == false) {
              // Quotes are stripped before splitting, so a comma inside quotes still splits the
              // field, and padding to nine columns turns missing trailing columns into empty
              // strings.
              List<string> csvLine = sr.ReadLine().Replace(@"""", "").Split(',').ToList();
              while (csvLine.Count < 9) { csvLine.Add(""); }

              CSVDataList dataList = new CSVDataList();
              // Rows lacking a mode or keyword are dropped; a mode other than 完全 (exact) or 一部
              // (partial) stays 0 and is skipped during matching.
              if (string.IsNullOrEmpty(csvLine[0]) == false
                && string.IsNullOrEmpty(csvLine[1]) == false) {
                dataList.RunMode = 0;
                if (csvLine[0].Trim() == "完全") dataList.RunMode = 1;
                if (csvLine[0].Trim() == "一部") dataList.RunMode = 2;
                csvLine[1] = csvLine[1].Replace(" ", "");
                dataList.Keyword = csvLine[1];//判別する文字
                dataList.Preset = string.IsNullOrEmpty(csvLine[2]) ? Data.VoicePreset : csvLine[2];
                dataList.Pitch = Data.Pitch;
                dataList.Speed = Data.Speed;
                dataList.Accent = Data.Accent;
                dataList.Volume = Data.Volume;
                // Example: the row 一部,こんにちは,,1.2 gives a partial-match rule with the default
                // preset, pitch 1.2 and the configured speed, accent and volume.
                if (float.TryParse(csvLine[3], out dataList.Pitch) == false) dataList.Pitch = Data.Pitch;
                if (float.TryParse(csvLine[4], out dataList.Speed) == false) dataList.Speed = Data.Speed;
                if (float.TryParse(csvLine[5], out dataList.Accent) == false) dataList.Accent = Data.Accent;
                if (float.TryParse(csvLine[6], out dataList.Volume) == false) dataList.Volume = Data.Volume;
                judgeDataList.Add(dataList);
              }
            }
            YukarinetteLogger.Instance.Debug("[info]ファイルを読み込みました" + text);
          }
          catch (Exception ex) {
            YukarinetteLogger.Instance.Debug("[ERROR] ファイル読み込み失敗 " + ex.Message);
          }
          finally { sr?.Close(); }
          // Set even after a read failure, so a partly read list is kept until the file's time
          // changes again.
          CSVloaded = true;
        }
      }
      catch (Exception ex) {
        YukarinetteLogger.Instance.Debug("[ERROR] CSV更新確認or読込失敗:" + ex.Message);
      }

      try {
        //辞書読み込み
        var DicfileInfo = new System.IO.FileInfo(Data.DicFile);
        try {
          dtDicUpdate = DicfileInfo.LastWriteTime;
        }
        catch (Exception) { dtDicUpdate = DicfileInfo.CreationTime; }
        if (Dicloaded == false || oldDicUpdate.ToFileTime() != dtDicUpdate.ToFileTime()) {
          DicDataList.Clear();
          System.IO.StreamReader sr = null;
          try {
            sr = new StreamReader(Data.DicFile, Encoding.GetEncoding("Shift_JIS"));
            while (sr.EndOfStream == false) {
              List<string> csvLine = sr.ReadLine().Replace(@"""", "").Split(',').ToList();
              while (csvLine.Count < 2) { csvLine.Add(""); }
              if (csvLine[0] != "") {
                // A duplicate key makes Add throw, which ends reading at that line, and the
                // entries read so far are kept.
                DicDataList.Add(csvLine[0], csvLine[1]);
              }

            }
            YukarinetteLogger.Instance.Debug("[info]ファイルを読み込みました" + text);
          }
          catch (Exception ex) {
            YukarinetteLogger.Instance.Debug("[ERROR] ファイル読み込み失敗 " + ex.Message);
          }
          finally { sr?.Close(); }
          Dicloaded = true;
        }
      }
      catch (Exception ex) {
        YukarinetteLogger.Instance.Debug("[ERROR] CSV更新確認or読込失敗:" + ex.Message);
      }

      //デフォルト設定
      string _preset = Data.VoicePreset;
      float _rateSpeed = Data.Speed;
      float _ratePitch = Data.Pitch;
      float _rateAccent = Data.Accent;
      float _rateVolume = Data.Volume;
      // Example: "A.I.VOICE/羽ノ華（雫）" gives [0] = "A.I.VOICE" (engine) and [1] = "羽ノ華（雫）" (library);
      // a name without '/' makes index 1 throw.
      string[] SetEngineList = _LibraryName.Split('/');
      bool _NoSettings = Data.NoSettings;
      string tempText = text;
      // Spaces are removed so the text compares with keywords, which were stored with spaces
      // removed.
      tempText = tempText?.Replace(" ", "");
      int lineno = 0;
      //テキストを比較処理にかけて設定を上書きする
      try {
        // Rules are tried in file order and the first match wins, so earlier rows take priority.
        lock (judgeDataList) {
          foreach (var csv in judgeDataList) {
            lineno += 1;
            if (csv.RunMode == 0) continue;

            if ((csv.RunMode == 1 && tempText == csv.Keyword.TrimStart().TrimEnd())
              || (csv.RunMode == 2 && tempText.IndexOf(csv.Keyword) >= 0)) {
              // A rule's preset is used only when it begins with the current library name;
              // otherwise the default preset stays, but the rule's rates still apply.
              if (string.IsNullOrEmpty(csv.Preset) == false && csv.Preset.IndexOf(SetEngineList[1]) == 0)
		_preset = csv.Preset;
              _rateSpeed = csv.Speed;
              _ratePitch = csv.Pitch;
              _rateAccent = csv.Accent;
              _rateVolume = csv.Volume;

              YukarinetteLogger.Instance.Debug($"[INFO] 最終判断({lineno}行): 認識文字＝{text}");
              break;
            }
          }
        }
      }
      catch (Exception ex) {
        YukarinetteLogger.Instance.Debug($"[ERROR] 条件判断失敗({lineno}行):{ex.Message}");
        // The check that throws runs before any value is copied, so every setting keeps its
        // default.
        tempText = text;
      }

      //辞書を通す
      foreach (var dic in DicDataList) {
        // Replacements run on the original text, spaces included, one entry at a time, so a later
        // entry can rewrite what an earlier one inserted.
        text = text.Replace(dic.Key, dic.Value);
      }

      //半角英字をひらがなに直す
      if (Data.FixEnglish == true)
      {
        text = RomaConvert.RomaToHira(text);
      }

      // The suffix is added after the romaji conversion, so it is never converted.
      text += Data.FixLastword;
      try {
        //(.json)ファイルを書いて設定ファイルの代わりにする
        var temppath = System.IO.Path.GetTempFileName();
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["Speed"] = _rateSpeed; //速度
        data["Pitch"] = _ratePitch; //高さ
        data["Accent"] = _rateAccent; //抑揚
        data["Volume"] = _rateVolume;//音量
        data["NoSettings"] = _NoSettings;
        data["Text"] = text;//読み上げさせる文字列
        data["Engine1"] = SetEngineList[1];//Engine Library
        data["Engine2"] = SetEngineList[0];//Engine
        // A non-empty preset replaces the library name that the player receives.
        if (string.IsNullOrEmpty(_preset) == false) data["Engine1"] = _preset;//最終判定で入れたものがあれば入れなおす
        using (var sw = new System.IO.StreamWriter(temppath, false, Encoding.UTF8)) {
          sw.Write(Newtonsoft.Json.JsonConvert.SerializeObject(data));
          sw.Close();
        }

        string folder = "PE";
        string pname = "PlayEngine.exe";
        // The 64-bit player is chosen if the engine list marks the engine/library pair as 64-bit,
        // or if this process is 64-bit; a preset name that differs from every library name finds
        // no match here.
        if ((from item in LibraryNames where item.EngineName == (string)data["Engine2"] && item.LibraryName == (string)data["Engine1"] select item.Is64BitProcess).Count()
            > 0 && (from item in LibraryNames where item.EngineName == (string)data["Engine2"] && item.LibraryName == (string)data["Engine1"] select item.Is64BitProcess).First() || System.Environment.Is64BitProcess) {
          folder = "PE64";
          pname = "PlayEngine64.exe";
        }

        //起動している場合はHTTP経由で読み上げを行う
        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(pname)).Length > 0) {
          using (var request = new System.Net.Http.HttpRequestMessage()) {
            // Each bitness has its own fixed local port.
            int port = folder == "PE64" ? 35741 : 35740;
            string url = String.Format("http://127.0.0.1:{0}/api/play?file={1}", port, temppath);
            request.Method = System.Net.Http.HttpMethod.Get;
            request.RequestUri = new System.Uri(url);
            // Blocks until the player answers or the timeout passes; the body is read and ignored.
            var response = netclient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
          }
        }
        else {
          //プロセス開始
          ProcessStartInfo psi = new ProcessStartInfo() {
            FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), folder, pname),
            Arguments = temppath,
            CreateNoWindow = true,
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
          };
          // Debug mode shows the player's window instead of hiding it.
          if (Data.DebugMode) {
            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
          }
          Process.Start(psi);
        }
      }
      catch (Exception ex) {
        YukarinetteLogger.Instance.Debug("[ERROR] 実行失敗2：" + ex.Message);
      }
      YukarinetteLogger.Instance.Debug("end.");
    }
  }
}
