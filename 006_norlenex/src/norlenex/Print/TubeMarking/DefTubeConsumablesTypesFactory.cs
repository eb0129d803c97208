/*
 * Builds the lists of consumable types that a tube printer series offers. For each type it fills
 * in a concentration range and a spec list taken from DefTypesConsumablesSpecListFactory.
 * MakeTypes picks the types by series. The TF980S variant uses a fixed label-only setup with a 1
 * to 9 range, and GetLeftRightMagin supplies four margin choices.
 */
using Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace norlenex.Print.TubeMarking
{
    public class DefTubeConsumablesTypesFactory
    {
        /// <summary>
        /// Returns 1 in every branch, so the minimum concentration is 1 for each series and type.
        /// </summary>
        protected static int GetDefTypesMinConcentration(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            if (printerSeries == TubePrinterSeries.P800)
            {
                return 1;
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                return 1;
            }
            return 1;
        }
        /// <summary>
        /// P800 gets 5, P900 and TF980S_Net get 7, and any other series, TF980S_Usb included, falls
        /// through to 5.
        /// </summary>
        protected static int GetDefTypesMaxConcentration(string tubeConsumablesTypeId, TubePrinterSeries printerSeries)
        {
            if (printerSeries == TubePrinterSeries.P800)
            {
                return 5;
            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                return 7;
            }
            else if (printerSeries == TubePrinterSeries.TF980S_Net)
            {
                return 7;
            }
            return 5;
        }
        /// <summary>
        /// Returns null for a series it does not list, such as UnKnown.
        /// </summary>
        public static List<TubeConsumablesType> MakeTypes(TubePrinterSeries printerSeries)
        {
            List<TubeConsumablesType> results = null;
            // P800 gets three types and P900 adds a fourth, while both TF980S series get only the
            // label type; any other series leaves results null.
            if (printerSeries == TubePrinterSeries.P800)
            {
                results = new List<TubeConsumablesType>() { TubeConsumablesManager.DefLabelType, TubeConsumablesManager.DefTubeType, TubeConsumablesManager.DefHeatShrinkTubeType };

            }
            else if (printerSeries == TubePrinterSeries.P900)
            {
                results = new List<TubeConsumablesType>() { TubeConsumablesManager.DefLabelType, TubeConsumablesManager.DefTubeType, TubeConsumablesManager.DefHeatShrinkTubeType, TubeConsumablesManager.DefDesignationStripType };

            }
            else if (printerSeries == TubePrinterSeries.TF980S_Usb || printerSeries == TubePrinterSeries.TF980S_Net)
            {
                results = new List<TubeConsumablesType>() { TubeConsumablesManager.DefLabelType };
            }
            if (results != null)
            {
                // Each type gets its range and spec list for this series. For example, on P900 the
                // tube type gets the range 1 to 7 and five tube specs.
                foreach (var item in results)
                {
                    item.minConcentration = GetDefTypesMinConcentration(item.id, printerSeries);
                    item.maxConcentration = GetDefTypesMaxConcentration(item.id, printerSeries);
                    item.norlenexTubeConsumablesSpecList = DefTypesConsumablesSpecListFactory.MakeList(item.id, printerSeries);
                }

            }
            return results;

        }
        /// <summary>
        /// Label type only, with a fixed 1 to 9 range and the five label specs from
        /// MakeListUsbNetTF980S. The 9 matches the maximum written by MakeInfoUsbNetTF980S.
        /// </summary>
        public static List<TubeConsumablesType> MakeTypesUsbNetTF980S()
        {
            List<TubeConsumablesType> results = null;

            results = new List<TubeConsumablesType>() { TubeConsumablesManager.DefLabelType };
            if (results != null)
            {
                foreach (var item in results)
                {
                    item.minConcentration = 1;
                    item.maxConcentration = 9;
                    item.norlenexTubeConsumablesSpecList = DefTypesConsumablesSpecListFactory.MakeListUsbNetTF980S();
                }

            }
            return results;

        }
        /// <summary>
        /// Four left/right margin choices with ids 1 to 4, whose MaginValue rises 2, 4, 10, 18; a
        /// new list is built on every call.
        /// </summary>
        public static List<UsbNet980SLeftRightMagin> GetLeftRightMagin()
        {
            return new List<UsbNet980SLeftRightMagin>() {
            new UsbNet980SLeftRightMagin(){ id="1", DisplayMaginName="极少",MaginValue=2},
            new UsbNet980SLeftRightMagin(){id="2",DisplayMaginName="少",MaginValue=4},
            new UsbNet980SLeftRightMagin(){id="3",DisplayMaginName="普通",MaginValue=10},
            new UsbNet980SLeftRightMagin(){id="4",DisplayMaginName="多",MaginValue=18},
            };


        }





    }
}
