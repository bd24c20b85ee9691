/*
 * Builds a modal settings dialog by reflection over ConfigData's public fields: a bool gets a
 * check box and any other field gets a text box filled from its current value. On OK, the
 * field-to-control map built in the constructor is read back, and every text is converted to its
 * field's type before any field is written. A bad entry therefore changes nothing, shows its error
 * and keeps the dialog open. Cancel only closes the dialog, and Show blocks until it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// 設定画面（ConfigData の項目ごとに入力欄を並べる）
  /// </summary>
  public class OptionWindow : Window {
    private ConfigManager mConfigManager;
    private Dictionary<FieldInfo, Control> mFields = new Dictionary<FieldInfo, Control>();

    public static void Show(ConfigManager configManager, string title, string name) {
      new OptionWindow(configManager, title, name).ShowDialog();
    }

    private OptionWindow(ConfigManager configManager, string title, string name) {
      mConfigManager = configManager;
      Title = title;
      SizeToContent = SizeToContent.WidthAndHeight;
      var panel = new StackPanel { Margin = new Thickness(8), MinWidth = 300 };
      panel.Children.Add(new Label { Content = name });
      foreach (var field in typeof(ConfigData).GetFields()) {
        object value = field.GetValue(configManager.Data);
        mFields[field] = value is bool check
          ? (Control)new CheckBox { IsChecked = check }
          : new TextBox { Text = Convert.ToString(value) };
        panel.Children.Add(new Label { Content = field.Name });
        panel.Children.Add(mFields[field]);
      }
      var ok = new Button { Content = "OK", IsDefault = true };
      ok.Click += OK_Click;
      panel.Children.Add(ok);
      panel.Children.Add(new Button { Content = "キャンセル", IsCancel = true });
      Content = panel;
    }

    //OKの時だけ入力値を設定に入れる
    private void OK_Click(object sender, RoutedEventArgs e) {
      try {
        // ChangeType and the Convert.ToString in the constructor both use the current culture, so
        // a shown float such as 1.5 parses back the same way.
        var values = mFields.ToDictionary(f => f.Key, f => f.Value is CheckBox check
          ? check.IsChecked == true
          : Convert.ChangeType(((TextBox)f.Value).Text, f.Key.FieldType));
        foreach (var value in values) {
          value.Key.SetValue(mConfigManager.Data, value.Value);
        }
        // Setting DialogResult closes the window opened by ShowDialog.
        DialogResult = true;
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, Title);
      }
    }
  }
}
