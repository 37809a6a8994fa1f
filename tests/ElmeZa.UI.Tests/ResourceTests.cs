/*
 * Scans the program's own .cs and .xaml sources with regular expressions for resource keys and
 * resource file paths, then checks them against the XAML dictionaries and files copied beside the
 * test program. Keys that the code builds at run time from enum names or fixed lists are added by
 * hand, because the scan cannot see them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ElmeZa.UI.Driver.Settings;
using Xunit;
using static Zalrerel.XearSDK;

namespace ElmeZa.UI.Tests
{
    /// <summary>
    /// The resources the code looks up by key or by path are shipped: every key in each language
    /// (strings) or in Images.xaml / Styles.xaml, every file beside the program.
    /// </summary>
    public class ResourceTests
    {
        private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static IEnumerable<string> SourceTexts()
        {
            // The source folder comes from a Sources metadata attribute on the test assembly, and
            // build output under bin or obj folders is skipped.
            string sources = typeof(ResourceTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Sources").Value;
            return Directory.EnumerateFiles(sources, "*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !Regex.IsMatch(f, @"[\\/](bin|obj)[\\/]"))
                .Select(File.ReadAllText);
        }

        /// <summary>
        /// Every language listed in the display-name file except the System entry.
        /// </summary>
        private static List<string> Languages() =>
            new JsonConfigHelper().Load<Dictionary<string, string>>(Path.Combine(Shipped, "Language", "LanguageDisplayName.json"))
                .Keys.Where(k => k != "System").ToList();

        /// <summary>
        /// Collects the x:Key of each top-level element in one shipped XAML dictionary.
        /// </summary>
        private static HashSet<string> DefinedKeys(string file) =>
            XDocument.Load(Path.Combine(Shipped, file)).Root.Elements()
                .Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))).ToHashSet();

        [Fact]
        public void EveryKeyTheCodeLooksUpIsDefined()
        {
            // Matches FindResource with a plain or $ string literal, and DynamicResource or
            // StaticResource markup; only one of the two groups matches, so joining them gives the
            // key.
            var keys = SourceTexts().SelectMany(t => Regex.Matches(t, @"FindResource\(\$?""(\w+)""\)|\{(?:Dynamic|Static)Resource (\w+)\}"))
                .Select(m => m.Groups[1].Value + m.Groups[2].Value).ToHashSet();
            keys.UnionWith(Enum.GetNames<CmJackType>().Select(n => "ToolTip_Icon_" + n));
            // Drops the first four characters of each license category name to form the short-name
            // key.
            keys.UnionWith(Enum.GetNames<CmLicenseCategory>().SelectMany(n => new[] { "Effect_ShortName_" + n.Substring(4), "ToolTip_" + n }));
            keys.UnionWith(new[] { "Information", "JackSetting", "LEDControl", "EffectControl", "AutoSwitchControl", "AutoSwitchSettingControl", "EndpointList", "FirmwareUpdate" }
                .Select(n => "Label_WindowTitle_" + n));
            keys.UnionWith(Enumerable.Range(1, 6).Select(n => "Text_Step_" + n));

            List<string> languages = Languages().Select(l => Path.Combine("Language", l + ".xaml")).ToList();
            var defined = languages.Concat(["Images.xaml", "Styles.xaml"]).ToDictionary(f => f, DefinedKeys);
            // Keys starting with Img_ must be in Images.xaml, keys ending in _Style must be in
            // Styles.xaml, and every other key must be in each language file.
            var missing = from key in keys
                          from file in key.StartsWith("Img_") ? ["Images.xaml"] : key.EndsWith("_Style") ? ["Styles.xaml"] : languages
                          where !defined[file].Contains(key)
                          select file + ": " + key;
            Assert.Empty(missing);
            // RotateAngle is looked up by x:Name rather than by key, so it is checked as plain
            // text.
            Assert.Contains("x:Name=\"RotateAngle\"", File.ReadAllText(Path.Combine(Shipped, "Styles.xaml")));
        }

        [Fact]
        public void EveryFileTheCodeReferencesIsShipped()
        {
            // One or more backslashes are allowed between the parts, so both escaped and verbatim
            // path literals match.
            var files = SourceTexts().SelectMany(t => Regex.Matches(t, @"Resources\\+Sound\\+(\w+)\\+(\w+\.wav)"))
                .Select(m => Path.Combine("Sound", m.Groups[1].Value, m.Groups[2].Value)).ToList();
            // Fails if the pattern finds nothing, so the file check below cannot pass trivially.
            Assert.NotEmpty(files);
            files.Add(Path.Combine("Sound", "HeadTracking", new JsonHeadTrackingConfig().TestSound));
            files.Add(Path.Combine("Images", "Blank.png"));
            files.Add(Path.Combine("Language", "LanguageDisplayName.json"));
            files.AddRange(Languages().Select(l => Path.Combine("Language", l + ".xaml")));
            Assert.DoesNotContain(files, f => !File.Exists(Path.Combine(Shipped, f)));
        }
    }
}
