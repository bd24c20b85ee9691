/*
 * Base class for per-voice reading: Speech hands each text and the current settings to the
 * subclass's SpeechControl, and Create only writes the voice name to the debug log.
 */
namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// 音声ごとの読み上げ処理の基底
  /// </summary>
  public abstract class AIVoiceManager {
    private string mVoiceName;

    public AIVoiceManager(string voiceName) {
      mVoiceName = voiceName;
    }

    public void Create() {
      YukarinetteLogger.Instance.Debug("音声認識開始 " + mVoiceName);
    }

    public void Speech(string text, ConfigData data) {
      SpeechControl(text, data);
    }

    protected abstract void SpeechControl(string text, ConfigData Data);
  }
}
