using System;

namespace norlenex.Util;

public static class ArabicUtils
{
    /// <summary>
    /// Arabic combining marks. They sit above or below a letter and take no joining form of their
    /// own.
    /// </summary>
    public static readonly int[] SupSubChars =
    [
        0x064B, 0x064C, 0x064D, 0x064E, 0x064F,
        0x0650, 0x0651, 0x0652, 0x0653, 0x0654,
        0x0655, 0x0656, 0x0657, 0x0658, 0x0659,
        0x065A, 0x065B, 0x065C, 0x065D, 0x065E,
        0x06D6, 0x06D7, 0x06D8, 0x06D9, 0x06DA,
        0x06DB, 0x06DC, 0x06DF, 0x06E0, 0x06E1,
        0x06E2, 0x06E3, 0x06E4, 0x06E7, 0x06E8,
        0x06EA, 0x06EB, 0x06EC
    ];

    //左上连接表，sun_stype第一项。
    public static readonly int[][] ChangeCharPosition =
    [
        // 2650 ARABIC LETTER HAMZA----
        [1569, 0xfe80, 0xfe80, 0xfe80, 0xfe80],
        // 2651 ARABIC LETTER ALEF WITH MADDA ABOVE----
        [1570, 0xfe82, 0xfe81, 0xfe82, 0xfe81],
        // 2652 ARABIC LETTER ALEF WITH HAMZA ABOVE----
        [1571, 0xfe84, 0xfe83, 0xfe84, 0xfe83],
        // 2653 ARABIC LETTER WAW WITH HAMZA ABOVE----
        [1572, 0xfe86, 0xfe85, 0xfe86, 0xfe85],
        // 2654 ARABIC LETTER ALEF WITH HAMZA BELOW----
        [1573, 0xfe88, 0xfe87, 0xfe88, 0xfe87],
        // 2655 ARABIC LETTER YEH WITH HAMZA ABOVE----
        [1574, 0xfe8a, 0xfe8b, 0xfe8c, 0xfe89],
        // 2656 ARABIC LETTER ALEF----
        [1575, 0xfe8e, 0xfe8d, 0xfe8e, 0xfe8d],
        // 2657 ARABIC LETTER BEH----
        [1576, 0xfe90, 0xfe91, 0xfe92, 0xfe8f],
        // 2658 ARABIC LETTER TEH MARBUTA----
        [1577, 0xfe94, 0xfe93, 0xfe94, 0xfe93],
        // 2659 ARABIC LETTER TEH----
        [1578, 0xfe96, 0xfe97, 0xfe98, 0xfe95],
        // 2660 ARABIC LETTER THEH----
        [1579, 0xfe9a, 0xfe9b, 0xfe9c, 0xfe99],
        // 2661 ARABIC LETTER JEEM----
        [1580, 0xfe9e, 0xfe9f, 0xfea0, 0xfe9d],
        // 2662 ARABIC LETTER HAH----
        [1581, 0xfea2, 0xfea3, 0xfea4, 0xfea1],
        // 2663 ARABIC LETTER KHAH----
        [1582, 0xfea6, 0xfea7, 0xfea8, 0xfea5],
        // 2664 ARABIC LETTER DAL----
        [1583, 0xfeaa, 0xfea9, 0xfeaa, 0xfea9],
        // 2665 ARABIC LETTER THAL----
        [1584, 0xfeac, 0xfeab, 0xfeac, 0xfeab],
        // 2666 ARABIC LETTER REH----
        [1585, 0xfeae, 0xfead, 0xfeae, 0xfead],
        // 2667 ARABIC LETTER ZAIN----
        [1586, 0xfeb0, 0xfeaf, 0xfeb0, 0xfeaf],
        // 2668 ARABIC LETTER SEEN----
        [1587, 0xfeb2, 0xfeb3, 0xfeb4, 0xfeb1],
        // 2669 ARABIC LETTER SHEEN----
        [1588, 0xfeb6, 0xfeb7, 0xfeb8, 0xfeb5],
        // 2670 ARABIC LETTER SAD----
        [1589, 0xfeba, 0xfebb, 0xfebc, 0xfeb9],
        // 2671 ARABIC LETTER DAD----
        [1590, 0xfebe, 0xfebf, 0xfec0, 0xfebd],
        // 2672 ARABIC LETTER TAH----
        [1591, 0xfec2, 0xfec3, 0xfec4, 0xfec1],
        // 2673 ARABIC LETTER ZAH----
        [1592, 0xfec6, 0xfec7, 0xfec8, 0xfec5],
        // 2674 ARABIC LETTER AIN----
        [1593, 0xfeca, 0xfecb, 0xfecc, 0xfec9],
        // 2675 ARABIC LETTER GHAIN----
        [1594, 0xfece, 0xfecf, 0xfed0, 0xfecd],
        [1595, 1595, 1595, 1595, 1595],
        [1596, 1596, 1596, 1596, 1596],
        [1597, 1597, 1597, 1597, 1597],
        [1598, 1598, 1598, 1598, 1598],
        [1599, 1599, 1599, 1599, 1599],
        //( 2682 ARABIC TATWEEL)----
        [1600, 1600, 1600, 1600, 1600],
        // 2683 ARABIC LETTER FEH----
        [1601, 0xfed2, 0xfed3, 0xfed4, 0xfed1],
        // 2684 ARABIC LETTER QAF----
        [1602, 0xfed6, 0xfed7, 0xfed8, 0xfed5],
        // 2685 ARABIC LETTER KAF----
        [1603, 0xfeda, 0xfedb, 0xfedc, 0xfed9],
        // 2686 ARABIC LETTER LAM----
        [1604, 0xfede, 0xfedf, 0xfee0, 0xfedd],
        // 2687 ARABIC LETTER MEEM----
        [1605, 0xfee2, 0xfee3, 0xfee4, 0xfee1],
        // 2688 ARABIC LETTER NOON----
        [1606, 0xfee6, 0xfee7, 0xfee8, 0xfee5],
        // 2689 ARABIC LETTER HEH----
        [1607, 0xfeea, 0xfeeb, 0xfeec, 0xfee9],
        // 2690 ARABIC LETTER WAW----
        [1608, 0xfeee, 0xfeed, 0xfeee, 0xfeed],
        // 2691 ARABIC LETTER ALEF MAKSURA----
        [1609, 0xfef0, 0xfef3, 0xfef4, 0xfeef],
        // 2692 ARABIC LETTER YEH----
        [1610, 0xfef2, 0xfef3, 0xfef4, 0xfef1]
    ];

    // 标记右连接表
    public static readonly int[] RightSet1 =
    [
        1580, 1581, 1582, 1607, 1593,
        1594, 1601, 1602, 1579, 1589,
        1590, 1591, 1603, 1605, 1606,
        1578, 1604, 1576, 1610, 1587,
        1588, 1592, 1574, 1600
    ];

    public static readonly int[] LeftSet2 =
    [
        1580, 1581, 1582, 1607, 1593,
        1594, 1601, 1602, 1579, 1589,
        1590, 1591, 1603, 1605, 1606,
        1578, 1604, 1576, 1610, 1587,
        1588, 1592, 1574, 1575, 1571,
        1573, 1570, 1583, 1584, 1585,
        1586, 1608, 1572, 1577, 1609,
        1600
    ];

    /// <summary>
    /// Pairs of consecutive presentation-form code points.
    /// </summary>
    public static readonly int[][] Specs =
    [
        [0xFEF5, 0xFEF6],
        [0xFEF7, 0xFEF8],
        [0xFEF9, 0xFEFA],
        [0xFEFB, 0xFEFC]
    ];

    /// <summary>
    /// Only the first character of for_sub is checked. An empty string throws when index 0 is read.
    /// </summary>
    static bool IsForConnect(string for_sub)
    {
        if (for_sub == null) return false;

        var chr = for_sub[0];
        for (var i = 0; i < LeftSet2.Length; i++)
            if (LeftSet2[i] == chr)
                return true;
        return false;
    }

    static bool IsPreConnect(string pre_sub)
    {
        if (pre_sub == null) return false;

        var chr = pre_sub[0];
        for (var i = 0; i < RightSet1.Length; i++)
            if (RightSet1[i] == chr)
                return true;
        return false;
    }

    /// <summary>
    /// Only the first character decides the result, because the loop returns on its first pass. The
    /// ranges are the Unicode Arabic block and Presentation Forms-A and -B. An empty string returns
    /// false.
    /// </summary>
    public static bool IsArabic(this string sub)
    {
        if (sub == null) return false; //空符为一切语言.

        for (var i = 0; i < sub.Length; i++)
        {
            var strChar = sub.Substring(i, 1);
            if (strChar.Equals("")) return false;
            var intChar = 0;
            intChar = strChar[0]; //返回单个字符的unicode值.
            if (intChar >= 0x600 && intChar <= 0x6ff || intChar >= 0xfb50 && intChar <= 0xfdff ||
                intChar >= 0xfe70 && intChar <= 0xfeff)
                return true;

            return false;
        }

        return false; //所有字符为空.
    }
}
