/*
 * A COM dispatch interface, marked obsolete, with one method under dispatch ID 1 that takes a
 * search term and a page number, both as strings.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using SolteVan.Common;

namespace VideoSites
{
    [Obsolete("Only for VideoSites v1 Products.")]
    [Guid("546858A1-7DFC-4ef1-A049-BD58FBDFF8BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iLookUpSite
    {
        [DispId(1)]
        void AnalyzeResults(string searchTerm, string pageNumber);
    }
}
