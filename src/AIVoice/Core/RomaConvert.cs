/*
 * Converts romaji to hiragana in two steps: a table built once from a kana grid plus a few
 * irregular spellings, then a left-to-right scan that takes the longest table key of up to three
 * letters. Any character that matches no key is copied as it is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Yukarinette.Distribution.Plugin.Core {
  /// <summary>
  /// 半角ローマ字をひらがなに直す
  /// </summary>
  public static class RomaConvert {
    private static Dictionary<string, string> mTable = new Dictionary<string, string>();

    static RomaConvert() {
      //子音ごとの「あいうえお」（空白は無い音）
      string consonants = " kstnhmyrwgzdbp";
      string kana = "あいうえおかきくけこさしすせそたちつてとなにぬねのはひふへほまみむめもや ゆ よらりるれろわ   をがぎぐげござじずぜぞだぢづでどばびぶべぼぱぴぷぺぽ";
      for (int i = 0; i < kana.Length; i++) {
        if (kana[i] == ' ') continue;
        // Consonant i / 5 with vowel i % 5: for example, i = 6 gives "k"+"i" = "ki" for き, and row
        // 0's leading space trims to a bare vowel.
        string roma = (consonants[i / 5] + "aiueo".Substring(i % 5, 1)).Trim();
        mTable[roma] = kana.Substring(i, 1);
        // i % 5 == 1 is each row's i-column, and i > 5 skips the vowel row, which gives kya, gya
        // and so on.
        if (i % 5 == 1 && i > 5) {
          //拗音（kya きゃ など）
          mTable[roma[0] + "ya"] = kana[i] + "ゃ";
          mTable[roma[0] + "yu"] = kana[i] + "ゅ";
          mTable[roma[0] + "yo"] = kana[i] + "ょ";
        }
      }
      foreach (var pair in "shiし shaしゃ shuしゅ shoしょ chiち chaちゃ chuちゅ choちょ jiじ jaじゃ juじゅ joじょ tsuつ fuふ".Split(' ')) {
        int length = pair.TakeWhile(c => c < 128).Count();
        mTable[pair.Substring(0, length)] = pair.Substring(length);
      }
    }

    public static string RomaToHira(string text) {
      var result = new StringBuilder();
      string lower = text.ToLowerInvariant();
      for (int i = 0; i < text.Length; i++) {
        char next = i + 1 < text.Length ? lower[i + 1] : ' ';
        // In kitte, the first t sees another t and adds っ, and the second t then starts て; doubled
        // vowels and nn are excluded.
        if (lower[i] == next && lower[i] >= 'a' && lower[i] <= 'z' && "aiueon".IndexOf(next) < 0) {
          result.Append('っ');
          continue;
        }
        if (lower[i] == 'n' && "aiueoy".IndexOf(next) < 0) {
          result.Append('ん');
          continue;
        }
        int length = 3;
        while (length > 0 && (i + length > text.Length || mTable.ContainsKey(lower.Substring(i, length)) == false)) length--;
        if (length == 0) {
          result.Append(text[i]);
          continue;
        }
        result.Append(mTable[lower.Substring(i, length)]);
        i += length - 1;
      }
      return result.ToString();
    }
  }
}
