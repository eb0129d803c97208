/*
 * Detects and converts element lists of templates older than version 2.0. isNeedUpgrade parses
 * tContents only below 2.0 and reports whether any element still has the old ignore flag. Upgrade
 * then moves that flag, shifts text down by measuring it, scales font sizes, and stores the JSON
 * back with the current version. DotVersionCompare supplies the dotted ordering.
 */
using Norlenex.Templates.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Layout;
using Avalonia.Media;
using Utils;
using norlenex.Util;

namespace Norlenex.Templates
{
    /// <summary>
    /// 模板升级
    /// </summary>
    public static class TemplateUpgrade
    {
        private static readonly string IsIgnorePropertyName = "isIgnoredWhenPrinting";
        private static readonly string IsPrintPropertyName = "isPrint";
        private static readonly string VerticalAlignmentPropertyName = "VerticalAlignment";

        private static readonly string TypePropertyName = "type";


        private static readonly string FontSizePropertyName = "fontIndex";

        private const Double OldFontSizeScale = 1.52;

        /// <summary>
        /// 是否需要升级
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static bool isNeedUpgrade(Template template)
        {
            // A blank Version compares below 2.0, so templates without a version are checked as
            // well.
            if (DotVersionCompare(template.Version, "2.0") < 0)
            {
                // Here the old key only has to be present, whatever its value; Upgrade itself
                // converts only elements whose value is 1.
                if (!String.IsNullOrEmpty(template.tContents))
                {
                    var data = JsonUtil.Deserialize<List<Dictionary<string, object>>>(template.tContents);
                    foreach (var dictionary in data)
                    {
                        if (dictionary.ContainsKey(IsIgnorePropertyName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static string GetStringValue(this Dictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key) && dictionary[key] != null)
            {
                return dictionary[key].ToString();
            }
            return String.Empty;
        }
        /// <summary>
        /// Parses the string form, so a stored 12.5 or "12.5" both give 12.5, while a missing key
        /// or "abc" gives null.
        /// </summary>
        public static double? GetDoubleValue(this Dictionary<string, object> dictionary, string key)
        {
            var value = dictionary.GetStringValue(key);
            double doubleValue = 0;
            if (double.TryParse(value, out doubleValue))
            {
                return doubleValue;
            }
            return null;
        }

        /// <summary>
        /// A missing size defaults to 12 for measuring only; the dictionary is not changed.
        /// </summary>
        private static double GetFontSize(double? fontSize)
        {
            if (!fontSize.HasValue)
            {
                return 12;
            }
            return fontSize.Value;
        }

        /// <summary>
        /// 处理默认字体
        /// </summary>
        /// <param name="fontFamily"></param>
        /// <returns></returns>
        private static FontFamily GetFontFamily(string fontFamily)
        {
            // Two specific family names are replaced by one fixed family before measuring. Any
            // other name is used as given.
            if (fontFamily == "阿里普惠体-常规" || fontFamily == "默认字体")
            {
                return new FontFamily("黑体");
            }
            return new FontFamily(fontFamily);
        }

        /// <summary>
        /// Converts the elements in place and writes them back. Any exception is logged and skips
        /// the write-back, leaving tContents and Version unchanged.
        /// </summary>
        public static void Upgrade(Template template)
        {
            try
            {
                var data = JsonUtil.Deserialize<List<Dictionary<string, object>>>(template.tContents);
                foreach (var dictionary in data)
                {
                    // Only elements whose old flag is 1 are touched. A non-integer value makes
                    // int.Parse throw, which aborts the whole upgrade.
                    if (dictionary.ContainsKey(IsIgnorePropertyName) && int.Parse(dictionary[IsIgnorePropertyName].ToString()) == 1)
                    {
                        var oldValue = dictionary[IsIgnorePropertyName];
                        dictionary.Remove(IsIgnorePropertyName);
                        dictionary[IsPrintPropertyName] = oldValue;

                        //在旧客户端上文本类型控件高度是根据内容自适应的，字体大小也是旧版本的1.33倍。上次有个客户的字无法打印出来，发现时文字高度可以打印区域之外，在模板中还看不出来。
                        if (dictionary.ContainsKey(TypePropertyName) && int.Parse(dictionary[TypePropertyName].ToString()) == 1)
                        {
                            // Text that already has an alignment keeps its top. Otherwise top
                            // alignment is set and top is moved down by half the gap between the
                            // box height and the measured text height.
                            if (!dictionary.ContainsKey(VerticalAlignmentPropertyName))
                            {
                                dictionary[VerticalAlignmentPropertyName] = VerticalAlignment.Top;
                                // Measures the text with the element's content, font and width
                                // (converted to pixels) to get its natural height. A missing width
                                // throws.
                                var temp = new Norlenex.Document.Views.Controls.CustomTextBlock()
                                {
                                    Text = dictionary.GetStringValue("_content"),
                                    FontFamily = GetFontFamily(dictionary.GetStringValue("familyName")),
                                    FontSize = GetFontSize(dictionary.GetDoubleValue("fontIndex")),
                                    Width = PixelUtil.ConvertToPixel(dictionary.GetDoubleValue("width").Value)
                                };
                                // A zero or negative measured height leaves top unchanged.
                                var autoHeight = PixelUtil.ConvertToMM(temp.GetAutoHeight());
                                if (autoHeight > 0)
                                {
                                    // E.g. height 10, measured height 6 and top 5 give an offset
                                    // of 2 and a new top of 7. A missing height or top throws.
                                    var offset = (dictionary.GetDoubleValue("height").Value - autoHeight) / 2;
                                    var currentTop = dictionary.GetDoubleValue("top").Value;
                                    dictionary["top"] = currentTop + offset;
                                }
                            }

                            // Runs for every flagged text element, even one that already had an
                            // alignment. E.g. fontIndex 16 becomes about 12.03. A missing key
                            // throws.
                            var offsetFontSize = double.Parse(dictionary[FontSizePropertyName].ToString());
                            dictionary[FontSizePropertyName] = offsetFontSize / 1.33;
                        }
                    }
                }

                // Version is stamped only after the JSON is rebuilt, so a failure above leaves the
                // template still below 2.0 and eligible again.
                template.tContents = JsonUtil.ToJsonString_IgnoreNull(data);
                template.Version = Template.CurrentVersion;

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 点分比较版本号
        /// </summary>
        /// <param name="version1"></param>
        /// <param name="version2"></param>
        /// <returns>  0:相等
        ///            1:version1大
        ///            -1:version2大
        ///  </returns>
        public static int DotVersionCompare(string version1, string version2)
        {
            // Returns 0, 1 or -1 like a comparer. A blank version sorts below any non-blank one,
            // and two blanks are equal.
            try
            {
                if (string.IsNullOrWhiteSpace(version1) && string.IsNullOrWhiteSpace(version2))
                {
                    return 0;
                }
                if (string.IsNullOrWhiteSpace(version1))
                {
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(version2))
                {
                    return 1;
                }

                // Empty segments are dropped, so "2..0" reads as 2.0. A non-numeric or overflowing
                // segment throws, and the method then returns -1.
                List<int> v1 = version1
                .Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse)
                .ToList();
                List<int> v2 = version2
                    .Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(int.Parse)
                    .ToList();

                // The shorter list is padded with zeros, so "2" equals "2.0", and "3.1.0" beats
                // "3.0.2" at the second part.
                int maxLength = Math.Max(v1.Count, v2.Count);
                for (int i = 0; i < maxLength; i++)
                {
                    int part1 = 0;
                    int part2 = 0;
                    if (i < v1.Count)
                    {
                        part1 = v1[i];
                    }
                    if (i < v2.Count)
                    {
                        part2 = v2[i];
                    }
                    if (part1 > part2)
                    {
                        return 1;
                    }
                    else if (part1 < part2)
                    {
                        return -1;
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
                return -1;
            }
        }
    }
}
