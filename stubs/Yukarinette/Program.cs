// Yukarinette 本体の代わり: 横の AIVoicePlugin_UnokaShizuku.dll を読み込み、標準入力の各行を認識した文として渡す
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Yukarinette {
  static class Program {
    static void Main() {
      var dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
      var assembly = Assembly.LoadFrom(Path.Combine(dir, "AIVoicePlugin_UnokaShizuku.dll"));
      Type[] types;
      try { types = assembly.GetTypes(); }
      catch (ReflectionTypeLoadException ex) { types = ex.Types; }
      var plugin = (IYukarinetteInterface)Activator.CreateInstance(types.First(
        t => t != null && !t.IsAbstract && typeof(IYukarinetteInterface).IsAssignableFrom(t)));
      plugin.Loaded();
      plugin.SpeechRecognitionStart();
      string line;
      while ((line = Console.ReadLine()) != null) {
        plugin.Speech(line);
      }
      plugin.SpeechRecognitionStop();
      plugin.Closed();
    }
  }
}
