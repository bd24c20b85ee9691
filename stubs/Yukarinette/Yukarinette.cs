// Yukarinette のプラグイン SDK の代わり（プラグインが使うメンバーだけ）
using System;
using System.Diagnostics;

namespace Yukarinette {
  public abstract class IYukarinetteInterface {
    public abstract string Name { get; }
    public abstract string GUID { get; }
    public abstract void Loaded();
    public abstract void Closed();
    public abstract void Setting();
    public abstract void SpeechRecognitionStart();
    public abstract void SpeechRecognitionStop();
    public abstract void Speech(string text);
  }

  public class YukarinetteLogger {
    public static YukarinetteLogger Instance { get; } = new YukarinetteLogger();

    public void Debug(string message) {
      var method = new StackFrame(1).GetMethod();
      Console.Error.WriteLine(method.DeclaringType.Name + "." + method.Name + ": " + message);
    }
  }
}
