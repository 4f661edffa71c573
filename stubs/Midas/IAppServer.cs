// Stand-in for the MIDAS type library's IAppServer interface, which no package registry serves.
using System.Runtime.InteropServices;

namespace Midas
{
    /// <summary>
    /// Declares no Guid, so .NET generates its interface ID, unlike the MIDAS type library's
    /// IAppServer, which has a fixed one.
    /// </summary>
    [ComVisible(true)]
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Delta, int MaxErrors, out int ErrorCount, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData);
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, [MarshalAs(UnmanagedType.Struct)] ref object Params, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData);
        object AS_DataRequest(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Data);
        object AS_GetProviderNames();
        object AS_GetParams(string ProviderName, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData);
        object AS_RowRequest(string ProviderName, [MarshalAs(UnmanagedType.Struct)] object Row, int RequestType, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, [MarshalAs(UnmanagedType.Struct)] ref object Params, [MarshalAs(UnmanagedType.Struct)] ref object OwnerData);
    }
}
