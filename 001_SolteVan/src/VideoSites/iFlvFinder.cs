/*
 * A COM late-bound interface, marked obsolete, whose three methods are bound to fixed dispatch IDs
 * that do not follow declaration order. Clients call by these IDs.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using SolteVan.Common;

namespace VideoSites
{
    [Obsolete("Only for VideoSites v1 Products.")]
    [Guid("1D60711D-04E3-4fc1-9827-F15833D42041")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iFlvFinder
    {
        [DispId(3)]
        void Init(string sAppManufacturer, string sAppName);
        [DispId(1)]
        bool GetFLVVideoUrl(string sInputUrl);
        [DispId(2)]
        CFlvFinder.QueryResult GetVideoUrl(string sInputUrl);
    }

}
