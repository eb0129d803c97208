/*
 * Holds static tables of Arabic characters and tests single characters against them. Two private
 * helpers check whether the first character of a string is in one of two connection sets, and
 * IsArabic checks whether a string begins with a code point from the Arabic ranges. Every table
 * stores characters as int, so each char literal is widened to its UTF-16 code unit and compared
 * numerically. The methods share no state beyond these read-only arrays.
 */
using System.Linq;

namespace Utils
{
    /// <summary>  
    /// Utility for handling Arabic strings.  
    /// </summary>  
public static class ArabicUtils
{
    #region Members  
    /**
     * Special Arabic chars set that are treated as positions the context of a
     *  sentence (staring, middle, end, etc.)
     */
    public static readonly int[][] ChangeCharPosition = new int[][]
    {
        new int[] {'ء', '\uFE80', '\uFE80', '\uFE80', '\uFE80'},
        new int[] {'آ', '\uFE82', '\uFE81', '\uFE82', '\uFE81'},
        new int[] {'أ', '\uFE84', '\uFE83', '\uFE84', '\uFE83'},
        new int[] {'ؤ', '\uFE86', '\uFE85', '\uFE86', '\uFE85'},
        new int[] {'إ', '\uFE88', '\uFE87', '\uFE88', '\uFE87'},
        new int[] {'ئ', '\uFE8A', '\uFE8B', '\uFE8C', '\uFE89'},
        new int[] {'ا', '\uFE8E', '\uFE8D', '\uFE8E', '\uFE8D'},
        new int[] {'ب', '\uFE90', '\uFE91', '\uFE92', '\uFE8F'},
        new int[] {'ة', '\uFE94', '\uFE93', '\uFE94', '\uFE93'},
        new int[] {'ت', '\uFE96', '\uFE97', '\uFE98', '\uFE95'},
        new int[] {'ث', '\uFE9A', '\uFE9B', '\uFE9C', '\uFE99'},
        new int[] {'ج', '\uFE9E', '\uFE9F', '\uFEA0', '\uFE9D'},
        new int[] {'ح', '\uFEA2', '\uFEA3', '\uFEA4', '\uFEA1'},
        new int[] {'خ', '\uFEA6', '\uFEA7', '\uFEA8', '\uFEA5'},
        new int[] {'د', '\uFEAA', '\uFEA9', '\uFEAA', '\uFEA9'},
        new int[] {'ذ', '\uFEAC', '\uFEAB', '\uFEAC', '\uFEAB'},
        new int[] {'ر', '\uFEAE', '\uFEAD', '\uFEAE', '\uFEAD'},
        new int[] {'ز', '\uFEB0', '\uFEAF', '\uFEB0', '\uFEAF'},
        new int[] {'س', '\uFEB2', '\uFEB3', '\uFEB4', '\uFEB1'},
        new int[] {'ش', '\uFEB6', '\uFEB7', '\uFEB8', '\uFEB5'},
        new int[] {'ص', '\uFEBA', '\uFEBB', '\uFEBC', '\uFEB9'},
        new int[] {'ض', '\uFEBE', '\uFEBF', '\uFEC0', '\uFEBD'},
        new int[] {'ط', '\uFEC2', '\uFEC3', '\uFEC4', '\uFEC1'},
        new int[] {'ظ', '\uFEC6', '\uFEC7', '\uFEC8', '\uFEC5'},
        new int[] {'ع', '\uFECA', '\uFECB', '\uFECC', '\uFEC9'},
        new int[] {'غ', '\uFECE', '\uFECF', '\uFED0', '\uFECD'},
        new int[] {'\u063B', '\u063B', '\u063B', '\u063B', '\u063B'},
        new int[] {'\u063C', '\u063C', '\u063C', '\u063C', '\u063C'},
        new int[] {'\u063D', '\u063D', '\u063D', '\u063D', '\u063D'},
        new int[] {'\u063E', '\u063E', '\u063E', '\u063E', '\u063E'},
        new int[] {'\u063F', '\u063F', '\u063F', '\u063F', '\u063F'},
        new int[] {'\u0640', '\u0640', '\u0640', '\u0640', '\u0640'},
        new int[] {'ف', '\uFED2', '\uFED3', '\uFED4', '\uFED1'},
        new int[] {'ق', '\uFED6', '\uFED7', '\uFED8', '\uFED5'},
        new int[] {'ك', '\uFEDA', '\uFEDB', '\uFEDC', '\uFED9'},
        new int[] {'ل', '\uFEDE', '\uFEDF', '\uFEE0', '\uFEDD'},
        new int[] {'م', '\uFEE2', '\uFEE3', '\uFEE4', '\uFEE1'},
        new int[] {'ن', '\uFEE6', '\uFEE7', '\uFEE8', '\uFEE5'},
        new int[] {'ه', '\uFEEA', '\uFEEB', '\uFEEC', '\uFEE9'},
        new int[] {'و', '\uFEEE', '\uFEED', '\uFEEE', '\uFEED'},
        new int[] {'ى', '\uFEF0', '\uFEF3', '\uFEF4', '\uFEEF'},
        new int[] {'ي', '\uFEF2', '\uFEF3', '\uFEF4', '\uFEF1'}
    };

    /// <summary>
    /// Holds code points from U+064B to U+065E and from U+06D6 to U+06EC, stored as int. Some
    /// values in the second span are left out, for example U+06DD, U+06DE, U+06E5 and U+06E6.
    /// Because of these gaps, a membership test against this array has to scan it rather than
    /// compare against the range bounds.
    /// </summary>
    public static readonly int[] SupSubChars =
    {
        '\u064B', // Fathatan  
        '\u064C', // Dammatan  
        '\u064D', // Kasratan  
        '\u064E', // Fatha  
        '\u064F', // Damma  
        '\u0650', // Kasra  
        '\u0651', // Shadda  
        '\u0652', // Sukun  
        '\u0653',
        '\u0654',
        '\u0655',
        '\u0656',
        '\u0657',
        '\u0658',
        '\u0659',
        '\u065A',
        '\u065B',
        '\u065C',
        '\u065D',
        '\u065E',
        '\u06D6',
        '\u06D7',
        '\u06D8',
        '\u06D9',
        '\u06DA',
        '\u06DB',
        '\u06DC',
        '\u06DF',
        '\u06E0',
        '\u06E1',
        '\u06E2',
        '\u06E3',
        '\u06E4',
        '\u06E7',
        '\u06E8',
        '\u06EA',
        '\u06EB',
        '\u06EC'
    };
    /**
       *   Lam-Alef ligatures
       * format: [ isolated form, final form ]
       */
    public static readonly int[][] Specs = new int[][]
    {
        new int[] {'\uFEF5', '\uFEF6'}, // Lam with Alef with madda above  
        new int[] {'\uFEF7', '\uFEF8'}, // Lam with Alef with hamza above  
        new int[] {'\uFEF9', '\uFEFA'}, // Lam with Alef with hamza under  
        new int[] {'\uFEFB', '\uFEFC'}  // Lam with Alef  
    };
    #endregion

    #region private  

    /// <summary>
    /// Returns true when the first character of forSub appears in LeftSet2, using a linear scan
    /// over its 36 entries. LeftSet2 holds every member of RightSet1 plus letters such as 'ا', 'د',
    /// 'ر' and 'و', so this test accepts strictly more characters than IsPreConnect.
    /// </summary>
    private static bool IsForConnect(string forSub)
    {
        // Null counts as not connecting; only null is screened, so any other input must hold at
        // least one character before index 0 is read.
        if (forSub == null) return false;
        var cp = forSub[0];
        foreach (var t in LeftSet2)
        {
            if (t == cp) return true;
        }
        return false;
    }
    /// <summary>
    /// Runs the same test as IsForConnect, but against RightSet1. The LINQ filter yields matching
    /// entries lazily and the loop body returns on the first one, so the result is true as soon as
    /// one entry equals cp.
    /// </summary>
    private static bool IsPreConnect(string preSub)
    {
        if (preSub == null) return false;
        var cp = preSub[0];
        foreach (var t in RightSet1.Where(t => t == cp))
            return true;
        return false;
    }
    /// <summary>  
    /// Is there character in right set.  
    /// </summary>  
    public static readonly int[] RightSet1 =
    {
        'ج', 'ح', 'خ', 'ه', 'ع', 'غ', 'ف', 'ق', 'ث', 'ص', 'ض', 'ط', 'ك', 'م', 'ن', 'ت', 'ل', 'ب', 'ي', 'س', 'ش', 'ظ', 'ئ', '\u0640'
    };
    /// <summary>  
    /// Is there character in left set.  
    /// </summary>  
    public static readonly int[] LeftSet2 =
    {
        'ج', 'ح', 'خ', 'ه', 'ع', 'غ', 'ف', 'ق', 'ث', 'ص', 'ض', 'ط', 'ك', 'م', 'ن', 'ت', 'ل', 'ب', 'ي', 'س', 'ش', 'ظ', 'ئ',
        'ا', 'أ', 'إ', 'آ', 'د', 'ذ', 'ر', 'ز', 'و', 'ؤ', 'ة', 'ى', '\u0640'
    };
    #endregion

    #region public methods  
    /// <summary>
    /// Decides by the first character alone, because the loop body returns on its first pass. So
    /// "مرحبا" gives true, while "a مرحبا" gives false. An empty string skips the loop and gives
    /// false.
    /// </summary>
    public static bool IsArabic(string sub)
    {
        if (sub == null) return false;
        var i = 0;
        while (i < sub.Length)
        {
            var s1 = sub.Substring(i, 1);
            if (s1.Equals("")) return false;

            int cp;
            cp = s1[0];
            // The three spans are the Unicode Arabic block and the two Arabic Presentation Forms
            // blocks. The shaped forms listed in ChangeCharPosition and Specs fall in the last
            // span, so already-shaped text also counts as Arabic.
            if ((cp >= 0x0600 && cp <= 0x06ff) || (cp >= 0xfb50 && cp <= 0xfdff) || (cp >= 0xfe70 && cp <= 0xfeff))
                return true;
            return false;
        }
        return false;
    }
    #endregion
}
}
