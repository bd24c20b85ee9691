// PlayEngine64.exe の代わり: A.I.VOICE に読ませる代わりに、渡された JSON ファイルの内容を1行表示する
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:35741/");
listener.Start();
Play(args[0]);
while (true) {
  var next = listener.GetContextAsync();
  if (!next.Wait(TimeSpan.FromMinutes(1))) break;
  var context = next.Result;
  try {
    context.Response.Close(Encoding.UTF8.GetBytes(Play(context.Request.QueryString["file"])), false);
  }
  catch (Exception ex) {
    context.Response.StatusCode = 500;
    context.Response.Close(Encoding.UTF8.GetBytes(ex.Message), false);
  }
}

static string Play(string file) {
  var d = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
  var line = $"{d.GetProperty("Engine2")}/{d.GetProperty("Engine1")}:「{d.GetProperty("Text")}」 速度={d.GetProperty("Speed")}"
    + $" 高さ={d.GetProperty("Pitch")} 抑揚={d.GetProperty("Accent")} 音量={d.GetProperty("Volume")} NoSettings={d.GetProperty("NoSettings")}";
  Console.WriteLine(line);
  return line;
}
