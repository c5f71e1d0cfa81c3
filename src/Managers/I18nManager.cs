/*
 * Translates UI text through plain key=value files in a Languages folder, keyed by the English
 * text. Initialize seeds default files, restores the language saved in lang.ini and loads it. T
 * then returns the translation, or else the English text, appending each untranslated key to
 * template.txt. Keys read back from that template at startup stop them being appended again in
 * later runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DoorbellLabelPrinter.Managers
{
    public static class I18nManager
    {
        private static string langFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
        private static string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang.ini");
        private static Dictionary<string, string> dict = new Dictionary<string, string>();
        
        public static List<string> AvailableLangs = new List<string>();
        public static string CurrentLanguage = "English";
        
        // 追踪是否有缺少的词条用于生成 template
        private static HashSet<string> missingKeys = new HashSet<string>();

        public static void Initialize()
        {
            if (!Directory.Exists(langFolder)) Directory.CreateDirectory(langFolder);
            
            // 写入基础预设语言包防呆
            string engFile = Path.Combine(langFolder, "English.txt");
            // Seed files are written only when absent, so edits to them survive restarts.
            if (!File.Exists(engFile)) File.WriteAllText(engFile, "# English\nLanguage (&L)=Language (&L)\n", System.Text.Encoding.UTF8);
            string zhFile = Path.Combine(langFolder, "简体中文.txt");
            if (!File.Exists(zhFile)) File.WriteAllText(zhFile, "Language (&L)=语言 (&L)\nFile (&F)=文件 (&F)\n", System.Text.Encoding.UTF8);
            
            // 载入上次生成的缺失词条模板 (防止每次启动覆盖)
            string templateFile = Path.Combine(langFolder, "template.txt");
            // Only the part before the first '=' on each template line is read, and lines without
            // '=' are skipped.
            missingKeys.Clear();
            if (File.Exists(templateFile))
            {
                foreach (var line in File.ReadAllLines(templateFile, System.Text.Encoding.UTF8))
                {
                    if (line.Contains("="))
                    {
                        string k = line.Split('=')[0].Trim();
                        if (!string.IsNullOrEmpty(k)) {
                            missingKeys.Add(k);
                        }
                    }
                }
            }
            
            AvailableLangs.Clear();
            foreach (var f in Directory.GetFiles(langFolder, "*.txt"))
            {
                // The template is excluded by the end of its name, so it never shows as a
                // language; any other file whose name ends in template.txt is left out too.
                if (!f.EndsWith("template.txt")) AvailableLangs.Add(Path.GetFileNameWithoutExtension(f));
            }

            if (File.Exists(configFile))
                CurrentLanguage = File.ReadAllText(configFile, System.Text.Encoding.UTF8).Trim();
            
            // A missing lang.ini, or a saved language whose file is gone, falls back to English.
            if (!AvailableLangs.Contains(CurrentLanguage)) CurrentLanguage = "English";
            LoadLanguage(CurrentLanguage);
        }

        /// <summary>
        /// Each call also saves langName to lang.ini, so the choice is kept for the next start. If
        /// the language file is missing, the dictionary stays empty and every T call returns
        /// English.
        /// </summary>
        public static void LoadLanguage(string langName)
        {
            dict.Clear();
            CurrentLanguage = langName;
            File.WriteAllText(configFile, langName, System.Text.Encoding.UTF8);
            
            string filePath = Path.Combine(langFolder, langName + ".txt");
            if (File.Exists(filePath))
            {
                foreach (var line in File.ReadAllLines(filePath, System.Text.Encoding.UTF8))
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;
                    if (line.Contains("="))
                    {
                        // Splitting at the first '=' lets translations contain '='. A literal \n
                        // in a value becomes a line break, and for a repeated key the first line
                        // wins.
                        int idx = line.IndexOf('=');
                        string k = line.Substring(0, idx).Trim();
                        string v = line.Substring(idx + 1).Trim().Replace("\\n", "\n"); 
                        if (!dict.ContainsKey(k)) dict.Add(k, v);
                    }
                }
            }
        }
        
        // 核心魔法：动态探针。如果找不到翻译，自动记录并输出模板
        public static string T(string engText)
        {
            // Keys are looked up and logged as the files hold them: trimmed, with a line break
            // written as "\n". An empty translation counts as missing, so template lines like
            // "Key=" fall back to the English text.
            string key = engText.Trim().Replace("\n", "\\n");
            if (dict.TryGetValue(key, out string val) && !string.IsNullOrEmpty(val))
            {
                return val;
            }
            
            // Each key is written once per run, and once overall thanks to the keys read at
            // startup. If the append fails, the key stays marked and is not retried.
            if (!missingKeys.Contains(key))
            {
                missingKeys.Add(key);
                try
                {
                    string templateFile = Path.Combine(langFolder, "template.txt");
                    File.AppendAllText(templateFile, key + "=\n", System.Text.Encoding.UTF8);
                }
                catch { }
            }
            
            // The untrimmed input is returned, not the normalised key.
            return engText;
        }
    }
}
