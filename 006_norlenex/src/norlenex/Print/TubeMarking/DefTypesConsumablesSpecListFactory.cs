/*
 * Maps tube printer series and consumable types to their spec lists and gives each spec an
 * instruct number. MakeList picks the specs for one type on one series and then stamps each spec
 * through GetDefSpecsInstruct. That numbering runs across all types of the series in the order
 * MakeTypes lists them, so a spec's number depends on the series. A second MakeList overload
 * builds fixed width specs for TF980S_Net only. MakeListUsbNetTF980S returns the five label specs
 * without numbering them.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.TubeMarking
{
    public class DefTypesConsumablesSpecListFactory
    {
        /// <summary>
        /// Compares the spec id with the known default specs in the series' branch and returns its
        /// position in that series' full spec sequence. An id matched in no branch, or a series
        /// other than P800, P900 and the TF980S pair, gets 0, the same as the 6 mm label spec.
        /// </summary>
        protected static int GetDefSpecsInstruct(string tubeConsumablesSpecId, TubePrinterSeries printerSeries)
        {
            // P800 numbers nine specs from 0 to 8: three labels, three tubes without 2q or 8q,
            // then three heat shrink sizes.
            if (TubePrinterSeries.P800 == printerSeries)
            {
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec6mm.id)
                {
                    return 0;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec9mm.id)
                {
                    return 1;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec12mm.id)
                {
                    return 2;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec1q.id)
                {
                    // For example, DefTubeSpec4q is 4 here but 5 on P900, because P900 puts
                    // DefTubeSpec2q before it.
                    return 3;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec4q.id)
                {
                    return 4;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec6q.id)
                {
                    return 5;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
                {
                    return 6;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
                {
                    return 7;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
                {
                    return 8;
                }
            }
            else if (TubePrinterSeries.P900 == printerSeries)
            {
                // P900 numbers thirteen specs from 0 to 12, adding the 2q and 8q tubes, the 8d
                // heat shrink size and the 4 mm designation strip.
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec6mm.id)
                {
                    return 0;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec9mm.id)
                {
                    return 1;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec12mm.id)
                {
                    return 2;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec1q.id)
                {
                    return 3;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec2q.id)
                {
                    return 4;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec4q.id)
                {
                    return 5;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec6q.id)
                {
                    return 6;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefTubeSpec8q.id)
                {
                    return 7;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
                {
                    return 8;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
                {
                    return 9;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
                {
                    return 10;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id)
                {
                    return 11;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
                {
                    return 12;
                }
            }
            else if (TubePrinterSeries.TF980S_Usb == printerSeries || TubePrinterSeries.TF980S_Net == printerSeries)
            {
                // Both TF980S series share one numbering of five label specs, 0 to 4, including
                // the 18 mm and 24 mm sizes that no other branch lists.
                if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec6mm.id)
                {
                    return 0;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec9mm.id)
                {
                    return 1;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec12mm.id)
                {
                    return 2;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec18mm.id)
                {
                    return 3;
                }
                else if (tubeConsumablesSpecId == TubeConsumablesManager.DefLabelSpec24mm.id)
                {
                    return 4;
                }
            }
            return 0;

        }
        /// <summary>
        /// Chooses the specs for one type and series, then stamps each with its instruct number. A
        /// type id the series does not list, or a series not handled here, returns null rather than
        /// an empty list.
        /// </summary>
        public static List<NorlenexTubeConsumablesSpec> MakeList(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            List<NorlenexTubeConsumablesSpec> results = null;
            if (printerSeries == TubePrinterSeries.P800)
            {
                // On P800 the label, tube and heat shrink types each get three specs, which
                // together take instruct values 0 to 8.
                if (tubeConsumablesTypeId == TubeConsumablesManager.DefLabelType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefLabelSpec6mm, TubeConsumablesManager.DefLabelSpec9mm, TubeConsumablesManager.DefLabelSpec12mm };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefTubeType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefTubeSpec1q, TubeConsumablesManager.DefTubeSpec4q, TubeConsumablesManager.DefTubeSpec6q };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefHeatShrinkTubeType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefHeatShrinkTubeSpec2d, TubeConsumablesManager.DefHeatShrinkTubeSpec4d, TubeConsumablesManager.DefHeatShrinkTubeSpec6d };
                }
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                // On P900 the lists hold 3, 5, 4 and 1 specs for label, tube, heat shrink and
                // designation strip, 13 in total, matching instruct values 0 to 12.
                if (tubeConsumablesTypeId == TubeConsumablesManager.DefLabelType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefLabelSpec6mm, TubeConsumablesManager.DefLabelSpec9mm, TubeConsumablesManager.DefLabelSpec12mm };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefTubeType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefTubeSpec1q, TubeConsumablesManager.DefTubeSpec2q, TubeConsumablesManager.DefTubeSpec4q, TubeConsumablesManager.DefTubeSpec6q, TubeConsumablesManager.DefTubeSpec8q };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefHeatShrinkTubeType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefHeatShrinkTubeSpec2d, TubeConsumablesManager.DefHeatShrinkTubeSpec4d, TubeConsumablesManager.DefHeatShrinkTubeSpec6d, TubeConsumablesManager.DefHeatShrinkTubeSpec8d };
                }
                else if (tubeConsumablesTypeId == TubeConsumablesManager.DefDesignationStripType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefDesignationStripSpec4mm };
                }
            }
            else if (printerSeries == TubePrinterSeries.TF980S_Usb || printerSeries == TubePrinterSeries.TF980S_Net)
            {
                // Only the label type has specs on the TF980S series; any other type id leaves
                // results null.
                if (tubeConsumablesTypeId == TubeConsumablesManager.DefLabelType.id)
                {
                    results = new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefLabelSpec6mm, TubeConsumablesManager.DefLabelSpec9mm, TubeConsumablesManager.DefLabelSpec12mm, TubeConsumablesManager.DefLabelSpec18mm, TubeConsumablesManager.DefLabelSpec24mm };
                }
            }

            if (results != null)
            {
                // Numbering happens after the list is chosen, so a spec's instruct reflects the
                // series passed in. For example, DefHeatShrinkTubeSpec6d is set to 8 on P800 and
                // to 10 on P900.
                foreach (var item in results)
                {
                    item.instruct = GetDefSpecsInstruct(item.id, printerSeries);
                }
            }
            return results;
        }

        /// <summary>
        /// Builds five width specs for TF980S_Net, with ids 1 to 5, SpecValue 6, 9, 12, 18 and 24
        /// and matching display names. Every other series, TF980S_Usb included, gets null.
        /// </summary>
        public static List<NetTubeMarkConsumableSpec> MakeList(TubePrinterSeries printerSeries)
        {
            List<NetTubeMarkConsumableSpec> results = null;
            if (printerSeries == TubePrinterSeries.TF980S_Net)
            {
                results = new List<NetTubeMarkConsumableSpec>() {
            new NetTubeMarkConsumableSpec(){ id="1", DisplaySpecName="6mm",SpecValue=6},
            new NetTubeMarkConsumableSpec(){id="2",DisplaySpecName="9mm",SpecValue=9},
            new NetTubeMarkConsumableSpec(){id="3",DisplaySpecName="12mm",SpecValue=12},
            new NetTubeMarkConsumableSpec(){id="4",DisplaySpecName="18mm",SpecValue=18},
            new NetTubeMarkConsumableSpec(){id="5",DisplaySpecName="24mm",SpecValue=24},
            };
            }
            return results;

        }
        /// <summary>
        /// Returns the five label specs, 6 to 24 mm, in a new list but does not assign instruct, so
        /// each spec keeps whatever value it already holds.
        /// </summary>
        public static List<NorlenexTubeConsumablesSpec> MakeListUsbNetTF980S()
        {
            return new List<NorlenexTubeConsumablesSpec>() { TubeConsumablesManager.DefLabelSpec6mm, TubeConsumablesManager.DefLabelSpec9mm, TubeConsumablesManager.DefLabelSpec12mm, TubeConsumablesManager.DefLabelSpec18mm, TubeConsumablesManager.DefLabelSpec24mm };
        }
    }
}
