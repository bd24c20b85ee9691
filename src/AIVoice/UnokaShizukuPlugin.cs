/*
 * Connects the host's plugin lifecycle to the configuration and the speech manager. Loaded must
 * run first, because it creates both objects that the other callbacks use. Name serves as the
 * settings key and as the engine/library pair.
 */
using System.Windows;
using Yukarinette.Distribution.Plugin.Core;



using Yukarinette;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Yukarinette.Distribution.Plugin {
    public class AIVoiceUnokaShizukuPlugin : IYukarinetteInterface {
        private ConfigManager mConfigManager;
        private AIVoiceManager mVoiceroidManager;

        public override string Name {
            get {
                return "A.I.VOICE/羽ノ華（雫）";
            }
        }

        public override string GUID {
            get {
                return "DF92B23C-057F-4F88-A876-928AE60CBDCE";
            }
        }
        public override void Loaded() {
            YukarinetteLogger.Instance.Debug("start.");

            // Settings are loaded from this config file under the plugin's name and saved back
            // under the same name in Closed.
            mConfigManager = new ConfigManager("AIVoicePlugin_UnokaShizuku.dll.config");
            mConfigManager.Load(Name);

            // The display name "A.I.VOICE/羽ノ華（雫）" becomes the engine/library pair that the manager
            // splits on '/'.
            mVoiceroidManager = new UnokaShizukuManager(Name);

            YukarinetteLogger.Instance.Debug("end.");
        }
        public override void Closed() {
            YukarinetteLogger.Instance.Debug("start.");

            mConfigManager.Save(Name);

            YukarinetteLogger.Instance.Debug("end.");
        }
        public override void Setting() {
            YukarinetteLogger.Instance.Debug("start.");
            OptionWindow.Show(mConfigManager, Name, Name);
            YukarinetteLogger.Instance.Debug("end.");
        }
        public override void SpeechRecognitionStart() {
            YukarinetteLogger.Instance.Debug("start.");
            mVoiceroidManager.Create();

            YukarinetteLogger.Instance.Debug("end.");
        }
        public override void SpeechRecognitionStop() {
            YukarinetteLogger.Instance.Debug("start.");
            YukarinetteLogger.Instance.Debug("end.");
        }
        public override void Speech(string text) {
            YukarinetteLogger.Instance.Debug("start.");

            // The current configuration object is passed on every call, so the manager reads the
            // file paths and rates afresh each time.
            mVoiceroidManager.Speech(text, mConfigManager.Data);

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
