/*
 * Converts between a list of element widths and a single integer rank, by counting with binomial
 * coefficients how many allowed width sequences sort before a given one. getRSSvalue ranks a width
 * array, gs1_getRSSwidths rebuilds the widths from a rank, and both use combins for C(n, r). Each
 * counting step can drop sequences in which an element is wider than maxWidth. It can also drop
 * sequences that contain no width-1 element, so a rank only counts sequences that pass those
 * filters.
 */
namespace Norlenex.BarCodes
{
    using System.Collections.Generic;

    public static class RSSUtils
    {
        /// <summary>
        /// Walks the elements left to right. For every width smaller than the element's actual
        /// width, it adds the number of allowed completions of the remaining elements, and the sum
        /// is the rank. Example with maxWidth 8 and noNarrow false: {1,2} gives 0, because its
        /// first element never tries a smaller width. {2,1} gives 1, because trial width 1 leaves 2
        /// modules for one element, which is C(1,0) = 1 sequence.
        /// </summary>
        static public int getRSSvalue(int[] widths, int maxWidth, bool noNarrow)
        {
            int n = widths.Length;

            int val = 0;

            int barWidth;

            // Modules still unassigned; each fixed element's width is subtracted so later counts
            // cover only what is left.
            int R_Elms = 0;
            foreach (int widths1 in widths)
            {
                R_Elms += widths1;
            }

            // Bit i is set while element i is at width 1 and cleared once its trial width grows,
            // so zero means no element so far is width 1.
            int narrowMask = 0;

            barWidth = 0;

            for (int contextLevel = 0; contextLevel < n - 1; contextLevel++)
            {
                int elmWidth;
                for (elmWidth = 1, narrowMask |= (1 << contextLevel);
                     elmWidth < widths[contextLevel];
                     elmWidth++, narrowMask &= ~(1 << contextLevel))
                {
                    // Get all possible sequences for elements with value "elmWidth" 
                    barWidth = combins(R_Elms - elmWidth - 1,
                                                n - contextLevel - 2);

                    // Remove combinations that would make an invalid configuration 
                    if (noNarrow == true && narrowMask == 0 &&
                        (R_Elms - elmWidth - (n - contextLevel - 1) >=
                         n - contextLevel - 1))
                    {
                        // Runs only when noNarrow is true and no width-1 element exists yet;
                        // removes the completions that would also contain no width-1 element.
                        barWidth -=
                            combins(R_Elms - elmWidth - (n - contextLevel),
                                    n - contextLevel - 2);
                    }
                    if (n - contextLevel - 1 > 1)
                    {
                        int lessVal;
                        int mxwElement;
                        // Counts completions where one remaining element is too wide, trying each
                        // too-wide value from the largest possible down to maxWidth + 1.
                        for (mxwElement = R_Elms - elmWidth - (n - contextLevel - 2),
                                 lessVal = 0;
                             mxwElement > maxWidth;
                             mxwElement--)
                        {
                            lessVal +=
                                combins(R_Elms - elmWidth - mxwElement - 1,
                                        n - contextLevel - 3);
                        }
                        // Multiplied by the number of remaining elements, since any one of them
                        // could be the too-wide one.
                        barWidth -= lessVal * (n - 1 - contextLevel);
                    }
                    else if (R_Elms - elmWidth > maxWidth)
                    {
                        // With one element left it must take all remaining modules, so that single
                        // sequence is dropped when it exceeds maxWidth.
                        barWidth--;
                    }
                    val += barWidth;
                } // end of for

                // elmWidth now equals widths[contextLevel]; the last element is never iterated, as
                // its width follows from the total.
                R_Elms -= elmWidth;
            } // end of for
            return val;
        }

        /// <summary>
        /// Computes C(n, r) without factorials: multiplies n down to the larger of r and n - r,
        /// dividing by 1, 2, ... after each product so every intermediate stays an exact integer.
        /// Example C(5, 2): 5/1 = 5, then 5*4/2 = 10. With r = 0 the loop does not run and 1 is
        /// returned.
        /// </summary>
        static int combins(int n, int r)
        {
            int maxDenom;
            int minDenom;
            if (n - r > r)
            {
                minDenom = r;
                maxDenom = n - r;
            }
            else
            {
                minDenom = n - r;
                maxDenom = r;
            }

            int val = 1;
            int j = 1;

            for (int i = n; i > maxDenom; i--)
            {
                val *= i;
                if (j <= minDenom)
                {
                    val /= j;
                    j++;
                }
            }
            while (j <= minDenom)
            {
                val /= j;
                j++;
            }
            return val;
        }

        /// <summary>
        /// Inverse of getRSSvalue. For each element but the last, it tries widths 1, 2, ... and
        /// subtracts each width's count of allowed completions from val until val goes negative,
        /// then restores that count and keeps the width. Example: val 1, n 3, elements 2, maxWidth
        /// 8, noNarrow 1 gives a count of 1 for width 1 and 1 for width 2. val goes 1, 0, -1, so
        /// the widths are {2, 1}.
        /// </summary>
        static public List<int> gs1_getRSSwidths(int val, int n, int elements, int maxWidth, int noNarrow)
        {
            List<int> widths = new List<int>();
            int bar;
            int elmWidth, mxwElement;
            int barWidth, subVal;

            int narrowMask = 0;
            for (bar = 0; bar < elements - 1; bar++)
            {
                /* Get all possible sequences for elements with the element
									width value */

                for (elmWidth = 1, narrowMask |= (1 << bar); ; elmWidth++,
                                                      narrowMask &= ~(1 << bar))
                {

                    barWidth = combins(n - elmWidth - 1, elements - bar - 2);

                    // Removes completions lacking a width-1 element only when noNarrow is 0 and no
                    // element so far is width 1.
                    if (noNarrow == 0 && narrowMask == 0 &&
                        (n - elmWidth - (elements - bar - 1) >=
                         elements - bar - 1))
                    {
                        barWidth -=
                            combins(n - elmWidth - (elements - bar),
                                    elements - bar - 2);
                    }

                    if (elements - bar - 1 > 1)
                    {
                        subVal = 0;
                        for (mxwElement = n - elmWidth - (elements - bar - 2);
                             mxwElement > maxWidth; mxwElement--)
                        {
                            subVal += combins(n - elmWidth - mxwElement - 1,
                                              elements - bar - 3);
                        }
                        barWidth -= subVal * (elements - 1 - bar);
                    }
                    else if (n - elmWidth > maxWidth)
                    {
                        barWidth--;
                    }

                    // The break is the only exit from this loop; it stops at the first width whose
                    // count pushes val below zero.
                    val -= barWidth;
                    if (val < 0)
                        break;
                }

                // Undoes the last subtraction, so val becomes the rank among completions of the
                // chosen width.
                val += barWidth;
                n -= elmWidth;
                widths.Add(elmWidth);
            }

            // The last width is whatever remains of the module total.
            widths.Add(n);

            return widths;
        }
    }
}
