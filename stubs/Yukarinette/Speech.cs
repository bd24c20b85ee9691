// 音声エンジン一覧を返す Speech ライブラリの代わり: A.I.VOICE はここでは入れられないので、一つも返さない
namespace Speech {
  public class SpeechEngineInfo {
    public string EngineName;
    public string LibraryName;
    public bool Is64BitProcess;
  }

  public class SpeechController {
    public static SpeechEngineInfo[] GetAllSpeechEngine(bool all) {
      return new SpeechEngineInfo[0];
    }
  }
}
