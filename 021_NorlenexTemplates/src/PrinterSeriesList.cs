/*
 * Loads the printer series list from the cloud and, for selected series, adds each machine's tube
 * consumables spec before handing the list to SimpleDataList. Refresh then notifies subscribers
 * through Refreshed.
 */
using System;
using System.Collections.Generic;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Utils;

namespace Norlenex.Templates
{
    public class PrinterSeriesList : SimpleDataList<PrinterSeriesInfo>
    {
        public override string Name
        {
            get { return "PrinterSeries"; }
        }

        public event Action<object,PrinterSeriesList> Refreshed;
        protected override List<PrinterSeriesInfo> GetCloundDataList()
        {
            var result = CommonApi.GetPrinterSeriesList();
            
            if (result!=null&&result.IsSuccess)
            {
                var lists = result.Data;
                if (lists != null)
                {
                    foreach (var printerSeries in lists)
                    {
                        if (printerSeries == null)
                            continue;
                        // Series that fail this test are skipped only for enrichment and still
                        // stay in the returned list. The series kept have colourType 3 or id "34",
                        // and a non-null machine list.
                        if ((printerSeries.colourType != 3 && printerSeries.id != "34") || printerSeries.machineList == null)
                            continue;
                        foreach(var pInfo in printerSeries.machineList)
                        {

                            if (string.IsNullOrWhiteSpace(pInfo.id))
                                continue;
                          
                            // This makes one request per machine. On failure, TubeConsumablesTypes
                            // keeps whatever it already held.
                            var tubeResutl= Norlenex.WebApi.CommonApi.GetTubeTemplateTubeConsumablesSpec(pInfo.id);
                            if (tubeResutl != null && tubeResutl.IsSuccess)
                            {
                                pInfo.TubeConsumablesTypes = tubeResutl.Data;
                            }
                        }
                    }
                }
                return lists;
            }
            // A null or failed response yields null, not an empty list.
            return null;
        }

        public override void Refresh()
        {
            base.Refresh();
            try
            {
                // The list is passed both as sender and as argument. A handler's exception is
                // logged and swallowed, so Refresh does not throw from it.
                if (Refreshed != null)
                    Refreshed(this, this);
            }
            catch (Exception e)
            {
                LogUtil.Log(e);
                
            }
        }
    }
}
