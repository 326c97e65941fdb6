using System.Runtime.InteropServices;

/// <summary>
/// The licence library's manager calls: they open and close its managers.
/// </summary>
internal static class ELSC
{
	[DllImport("lmgr", CallingConvention = CallingConvention.Cdecl)]
	public static extern int ELSC_create_managers();

	[DllImport("lmgr", CallingConvention = CallingConvention.Cdecl)]
	public static extern int ELS_close_managers();
}
