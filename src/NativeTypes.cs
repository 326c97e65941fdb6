using System.Runtime.InteropServices;

// The native types of the licence client, opaque to this code: it reaches them only through
// pointers and fixed offsets, or as default(...), so none has members.
namespace std
{
	/// <summary>One feature entry: a std::string in a 28-byte slot.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct basic_string { }
	internal struct FeatureBuffer { }
	internal struct NativeStructA { }
	internal struct allocator { }
	internal struct NativeStructM { }
	internal struct a2 { }
	internal struct const_iterator { }
	internal struct a5 { }
	internal struct a7 { }
	internal struct iterator_base { }
	internal struct ag { }
	internal struct aj { }
	internal struct ar { }
	internal struct iterator { }
	internal struct bb { }
	internal struct be { }
	internal struct o { }
	internal struct w { }
	internal struct z { }
}

namespace ATL
{
	internal struct ag { }
	internal struct CComVariant { }
	internal struct CComCriticalSection { }
	internal struct CComBSTR { }
	internal struct bg { }
	internal struct bo { }
	internal struct bs { }
	internal struct c { }
	internal struct l { }
	internal struct o { }
	internal struct x { }
	internal struct z { }
}

namespace kb
{
	internal class a
	{
		internal struct kr { }
	}
	internal class b { }
	/// <summary>Holds one GCHandle.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct c { }
	internal struct e { }
}

/// <summary>The licence job.</summary>
internal struct cs { }
internal struct CRITICAL_SECTION { }
internal struct br { }
/// <summary>The vendor-code block of the licence record.</summary>
internal struct bz { }
/// <summary>Error information; its first int is the error number.</summary>
internal struct @as { }
internal struct VARIANT { }
internal struct bx { }
internal struct cf { }
internal struct bq { }
internal struct bs { }
internal struct gcroot { }
internal struct ai { }
internal enum ac { }
