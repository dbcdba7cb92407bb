/*
 * Declares the native functions this assembly calls and pins the static fields that native code
 * reaches by address. The functions cover several groups: Win32 pointer encoding, C runtime
 * memory, file and string routines, C++ exception support, iostream, streambuf, locale and codecvt
 * members, and mimetic MIME field, header and body members. Every method is static extern on one
 * partial class, so callers reach them as Module1.Name and pass raw pointers. Callers own every
 * buffer and object they pass in. The DllImport members that pass a native object first use
 * ThisCall, free functions use Cdecl, and the mimetic members carry no DllImport at all.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using mimetic;
using std;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps this static field at one address for the life of the application
	/// domain. Native code may therefore hold a raw pointer to it without the garbage collector
	/// moving it. Every field in this class carries the same attribute for the same reason.
	/// </summary>
	[FixedAddressValueType]
	internal static int staticInitState;

	/// <summary>
	/// The four b.Progress.State fields share a type but are separate pinned slots, so writing one
	/// leaves the others unchanged.
	/// </summary>
	[FixedAddressValueType]
	internal static b.Progress.State progressStateFirst;

	[FixedAddressValueType]
	internal static bool staticInitFlag;

	[FixedAddressValueType]
	internal static b.Progress.State progressStateSecond;

	[FixedAddressValueType]
	internal static int staticInitCounter;

	[FixedAddressValueType]
	internal static b.Progress.State progressStateThird;

	[FixedAddressValueType]
	internal static b.Progress.State progressStateFourth;

	[FixedAddressValueType]
	internal static _Fac_tidy_reg_t facTidyReg;

	/// <summary>
	/// This uint is kept beside the begin and end pointers that follow as a count for the table
	/// they bound.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// The field is a pointer to a slot, and each slot holds a parameterless delegate*&lt;void&gt;.
	/// Stepping the pointer by one moves it by the width of one function pointer, not by one byte.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// This field is an untyped native pointer. It is pinned so that its own address, and not only
	/// the value it holds, can be handed to native code.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* staticPointer;

	[FixedAddressValueType]
	internal static int staticValue;

	/// <summary>
	/// DecodePointer reverses EncodePointer, so a pointer passed through both calls in the same
	/// process comes back unchanged. The ReliabilityContract promises no state corruption and
	/// success, which allows a call inside a constrained execution region.
	/// SuppressUnmanagedCodeSecurity skips the stack walk for unmanaged-code permission that would
	/// otherwise run on each call.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public static extern unsafe void* DecodePointer(void* Ptr);

	/// <summary>
	/// Cdecl means the caller pops the arguments. This import needs it as a C runtime export, while
	/// the two KERNEL32 imports use the platform default. It takes no argument and returns a
	/// pointer value that a caller can compare against slots that hold encoded pointers.
	/// </summary>
	[DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public static extern unsafe void* _encoded_null();

	/// <summary>
	/// The value EncodePointer returns is scrambled with a per-process secret. Never call it or
	/// dereference it directly; decode it first, and only inside the process that encoded it.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public static extern unsafe void* EncodePointer(void* Ptr);

	/// <summary>
	/// With ThisCall, p0 is the C++ this pointer and any later parameters are the method's own
	/// arguments. SetLastError makes the marshaller save the thread's last Win32 error right after
	/// the call, so Marshal.GetLastWin32Error can read it later.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ContainerBase0OrphanAll(_Container_base0 *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void FacetRegister(std.locale.facet *p0);

	/// <summary>
	/// sbyte* here stands for a C char*, so the message must be a byte string laid out the way the
	/// native side reads it, not a .NET string.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ThrowLengthError(sbyte* p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

	/// <summary>
	/// Register, detect-rethrow and unregister all take the same raw exception-object pointer as
	/// their first argument. The size query takes no argument and returns its byte count as an int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void *p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxDetectRethrow(void *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxRegisterExceptionObject(void *p0, void *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxExceptionFilter(void *p0, void *p1, int p2, void *p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *@new(uint p0);

	/// <summary>
	/// Two ExceptionConstruct overloads exist: this one builds p0 from an existing exception p1,
	/// and the sbyte** one builds it from a pointer to a C string pointer. p0 is caller-owned
	/// storage, and ExceptionDestruct must run on it before that storage is freed or reused.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe exception *ExceptionConstruct(exception *p0, exception *p1);

	/// <summary>
	/// StdCall means the callee pops its own two arguments. p0 is the object being thrown, and p1
	/// describes its type to the C++ runtime.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void _CxxThrowException(void *p0, _s__ThrowInfo *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ReleaseMemory(void *p0);

	/// <summary>
	/// memmove copies p2 bytes from p1 to p0 and stays correct when the two ranges overlap. For
	/// example, shifting a buffer left by 3 bytes in place needs memmove rather than the memcpy
	/// declared at the end. Both functions return p0.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *memmove(void *p0, void *p1, uint p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __ExceptionPtrCopy(void *p0, void *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void delete(void *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ExceptionDestruct(exception *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe exception *ExceptionConstruct(exception *p0, sbyte **p1);

	/// <summary>
	/// memchr scans the first p2 bytes at p0 for the byte value p1, converted to unsigned char. It
	/// returns a pointer to the first match, or null if there is none. For example, searching "abc"
	/// with length 3 for 'c' returns p0 + 2, while the same search with length 2 returns null.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *memchr(void *p0, int p1, uint p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ContainerBase0Swap(_Container_base0 *p0, _Container_base0 *p1);

	/// <summary>
	/// The construct call initialises caller-owned storage at p0 and returns a pointer to it.
	/// ContainerBase12Destruct must later run on that same storage.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe _Container_base12 *ContainerBase12Construct(_Container_base12 *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ContainerBase12Destruct(_Container_base12 *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void ContainerBase12OrphanAll(_Container_base12 *p0);

	/// <summary>
	/// The locale id is turned into an index returned as uint, the width of a 32-bit size_t.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe uint LocaleIdValue(std.locale.id *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe std.locale.facet *FacetDecref(std.locale.facet *p0);

	/// <summary>
	/// MarshalAs U1 reads the native one-byte bool. Without it, the marshaller treats the return as
	/// a four-byte Win32 BOOL and can pick up stray upper bytes, which would turn a false into
	/// true.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool CodecvtAlwaysNoconv(std.codecvt_base *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IosGood(std.ios_base *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int IosFlags(std.ios_base *p0);

	/// <summary>
	/// There are two IosWidth overloads. This one reads the current field width as a 64-bit long.
	/// The next one takes a new width p1 and, under the standard ios_base contract, returns the
	/// previous width.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe long IosWidth(ios_base *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe long IosWidth(ios_base *p0, long p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cd *StreambufConstruct(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufDestruct(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int StreambufSputc(cd *p0, sbyte p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufEback(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufGptr(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufPbase(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufPptr(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufEgptr(cd *p0);

	/// <summary>
	/// Under the standard streambuf contract, p1, p2 and p3 are the start, current position and end
	/// of the get area, and p1 &lt;= p2 &lt;= p3 must hold. StreambufGbump then moves the current
	/// pointer by a signed int. For example, after Setg(b, b, b + 10), a Gbump(4) leaves the
	/// current pointer at b + 4 with 6 bytes still unread.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufSetg(cd *p0, sbyte *p1, sbyte *p2, sbyte *p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufEpptr(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufGbump(cd *p0, int p1);

	/// <summary>
	/// The two-pointer StreambufSetp sets the start and end of the put area. The four-parameter
	/// overload further down takes a separate third pointer. StreambufPbump advances the put
	/// position in the same way Gbump advances the get position.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufSetp(cd *p0, sbyte *p1, sbyte *p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void IosDestruct(cl *p0);

	/// <summary>
	/// p1 is the new stream state as an int. p2 is marshalled as a one-byte bool to match the
	/// native signature.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void IosClear(cl *p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cd *IosRdbuf(cl *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *OstreamInsert(cn *p0, cd *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *OstreamFlush(cn *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void IstreamDestruct(bv *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void IostreamDestruct(cs *p0);

	/// <summary>
	/// The parameters follow std::codecvt::in. p1 is the conversion state, and p2 to p3 is the
	/// source range. p4 receives how far the source was consumed. p5 to p6 is the destination
	/// range, and p7 receives how far it was filled. The int result uses the codecvt_base values 0
	/// ok, 1 partial, 2 error and 3 noconv. For example, 10 source bytes with room for 4 outputs in
	/// a one-to-one conversion gives partial, with p4 at p2 + 4 and p7 at p6.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int CodecvtIn(cc *p0, int *p1, sbyte *p2, sbyte *p3, sbyte **p4, sbyte *p5, sbyte *p6, sbyte **p7);

	/// <summary>
	/// CodecvtOut has the same layout as CodecvtIn and uses the same result codes, but converts in
	/// the opposite direction.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int CodecvtOut(cc *p0, int *p1, sbyte *p2, sbyte *p3, sbyte **p4, sbyte *p5, sbyte *p6, sbyte **p7);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufPbump(cd *p0, int p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufGninc(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufGndec(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufSetp(cd *p0, sbyte *p1, sbyte *p2, sbyte *p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte *StreambufPninc(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufInit(cd *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cl *IosConstruct(cl *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe bv *IstreamConstruct(bv *p0, cd *p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cs *IostreamConstruct(cs *p0, cd *p1, int p2);

	/// <summary>
	/// CodecvtUnshift writes into p2 to p3 any bytes needed to return state p1 to its initial
	/// state. It stores the end of what it wrote in p4, and its result uses the same codes as
	/// CodecvtIn.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int CodecvtUnshift(cc *p0, int *p1, sbyte *p2, sbyte *p3, sbyte **p4);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe locale *StreambufGetloc(cd *p0, locale *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void StreambufInit(cd *p0, sbyte **p1, sbyte **p2, int *p3, sbyte **p4, sbyte **p5, int *p6);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *IosTie(cl *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void OstreamOsfx(cn *p0);

	/// <summary>
	/// This call uses Cdecl rather than ThisCall because no object pointer comes first. p0 is a
	/// slot the call fills through the double pointer, p1 is the locale, and the uint result is
	/// returned to the caller.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe uint CodecvtGetcat(locale.facet **p0, locale *p1);

	/// <summary>
	/// StreambufSputn writes up to p2 bytes from p1 and returns how many it wrote as a long. A
	/// result below p2 means the buffer did not take the rest.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe long StreambufSputn(cd *p0, sbyte *p1, long p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe sbyte IosFill(cl *p0);

	/// <summary>
	/// The members declared without DllImport carry PreserveSig | Unmanaged. Unmanaged marks the
	/// body as native code, and PreserveSig returns the declared value as it is instead of mapping
	/// it to an exception. FieldConstruct has a default and a copy overload, FieldAssign copies p1
	/// into the already-built p0, and FieldDestruct ends either kind of construction.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Field *FieldAssign(Field *p0, Field *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Field *FieldConstruct(Field *p0, Field *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ai *ContentTypeStr(ContentType *p0, ai *p1);

	/// <summary>
	/// MimeEntityHeader and MimeEntityHeaderConst both map an entity to its Header.
	/// HeaderContentType and HeaderContentTypeConst follow the same pattern one level down.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Header *MimeEntityHeader(MimeEntity *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void FieldSetName(Field *p0, ai *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void FieldDestruct(Field *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Field *FieldConstruct(Field *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe istring *ContentTypeType(ContentType *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe istring *ContentTypeSubtype(ContentType *p0);

	/// <summary>
	/// ContentTypeIsMultipart returns a one-byte bool, read with the same U1 rule as the other bool
	/// results here.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool ContentTypeIsMultipart(ContentType *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ContentType *HeaderContentType(Header *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ai *BodyPreamble(Body *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ai *BodyEpilogue(Body *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void MimeEntityDestruct(MimeEntity *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Body *BodyConstruct(Body *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe bad_cast *BadCastConstruct(bad_cast *p0, sbyte *p1);

	/// <summary>
	/// UncaughtException takes no arguments and returns a one-byte bool.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool UncaughtException();

	/// <summary>
	/// fclose returns 0 on success and EOF (-1) on failure. In either case the stream pointer must
	/// not be used afterwards.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fclose(_iobuf *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe _iobuf *OpenFileShared(sbyte *p0, int p1, int p2);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fflush(_iobuf *p0);

	/// <summary>
	/// The C standard requires setvbuf to run after the stream is opened and before any other
	/// operation on it. p1 is the buffer, p2 the mode and p3 the buffer size in bytes. The call
	/// returns 0 on success.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int setvbuf(_iobuf *p0, sbyte *p1, int p2, uint p3);

	/// <summary>
	/// fgetpos stores a 64-bit position in *p1, and fsetpos restores a position from the same kind
	/// of value. Both return 0 on success. Treat these values as opaque tokens to hand back to
	/// fsetpos, not as byte counts to calculate with.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fsetpos(_iobuf *p0, long *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fgetpos(_iobuf *p0, long *p1);

	/// <summary>
	/// _fseeki64 takes a 64-bit offset and an origin p2 of 0, 1 or 2, meaning the start of the
	/// file, the current position or the end (SEEK_SET, SEEK_CUR, SEEK_END). For example, offset -4
	/// with origin 2 places the position four bytes before the end of the file. It returns 0 on
	/// success.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int _fseeki64(_iobuf *p0, long p1, int p2);

	/// <summary>
	/// fwrite returns the number of complete items written, not bytes. With size 4 and count 10,
	/// success returns 10; a short result such as 7 means only 28 bytes went out.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe uint fwrite(void *p0, uint p1, uint p2, _iobuf *p3);

	/// <summary>
	/// Every _lock_file must be matched by an _unlock_file on the same stream, including on error
	/// paths. Otherwise other threads that use that stream block.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void _unlock_file(_iobuf *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void _lock_file(_iobuf *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void FieldSetValue(Field *p0, ai *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *OstreamWriteField(cn *p0, Field *p1);

	/// <summary>
	/// HeaderField and HeaderHasField take the same header and field name arguments, so a caller
	/// can test whether a field is present before fetching it.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Field *HeaderField(Rfc822Header *p0, ai *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ai *FieldGetValue(Field *p0, ai *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool HeaderHasField(Rfc822Header *p0, ai *p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe MimeEntity *MimeEntityConstruct(MimeEntity *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe MultipartMixed *MultipartMixedConstruct(MultipartMixed *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ContentTransferEncoding *HeaderContentTransferEncoding(Header *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe ContentType *HeaderContentTypeConst(Header *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Header *MimeEntityHeaderConst(MimeEntity *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe Body *MimeEntityBody(MimeEntity *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe fx *BodyParts(Body *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void MimeEntityDispose(MimeEntity *p0);

	/// <summary>
	/// ungetc pushes p0 back so that the next read from p1 returns it. It returns the pushed value,
	/// or EOF on failure. The C standard guarantees only one pushed-back character.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int ungetc(int p0, _iobuf *p1);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fputc(int p0, _iobuf *p1);

	/// <summary>
	/// fgetc returns an int so that EOF (-1) stays distinct from byte 0xFF, which comes back as
	/// 255. Narrowing the result to sbyte before comparing would make both values -1.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int fgetc(_iobuf *p0);

	/// <summary>
	/// toupper expects EOF or a value that fits in an unsigned char. For example, 97 ('a') returns
	/// 65 ('A'), and values that are not lowercase letters return unchanged.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int toupper(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *AllocateMemory(uint p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe locale._Locimp *LocaleInit();

	/// <summary>
	/// LockitAcquire and LockitRelease take the same int argument. Each acquire must be followed by
	/// a release with that same value.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void LockitAcquire(int p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void LockitRelease(int p0);

	/// <summary>
	/// memcpy_s takes the destination size as p1 and the count as p3. It returns 0 on success. If
	/// p3 is larger than p1, for example 20 bytes into a 16-byte destination, it returns a nonzero
	/// error code instead of writing past p1 bytes.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int memcpy_s(void *p0, uint p1, void *p2, uint p3);

	/// <summary>
	/// atoi, atol and atof return 0 (0.0 for atof) when the text has no leading number, which a
	/// caller cannot tell apart from the text "0". atol returns int because C long is 32 bits on
	/// Windows.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int atoi(sbyte *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe double atof(sbyte *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int atol(sbyte *p0);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void OstreamDestruct(cn *p0);

	/// <summary>
	/// p1 is the buffer the stream writes through. p2 is marshalled as a one-byte bool, and p3 is
	/// passed as a plain int.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *OstreamConstruct(cn *p0, cd *p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

	/// <summary>
	/// remove returns 0 when the named file was deleted and nonzero otherwise, for example when the
	/// file does not exist.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int @remove(sbyte *p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe int decode_amr_to_wav(sbyte *p0, sbyte *p1);

	/// <summary>
	/// The OstreamInsert overloads differ only in their second parameter. C# overload resolution
	/// picks this one for an int argument and the earlier one for a buffer pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe cn *OstreamInsert(cn *p0, int p1);

	/// <summary>
	/// _getFiberPtrId returns a pointer that identifies the fiber currently running.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *_getFiberPtrId();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _amsg_exit(int p0);

	/// <summary>
	/// __security_init_cookie sets the stack guard value. It must run before any guarded function
	/// returns, because a cookie that changes under a live frame fails that frame's check.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Sleep uses StdCall and takes p0 in milliseconds. A value of 0 gives up the rest of the
	/// current time slice.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

	/// <summary>
	/// _cexit runs the C runtime exit cleanup without ending the process.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _cexit();

	/// <summary>
	/// __FrameUnwindFilter returns a structured exception filter value: 1 runs the handler, 0
	/// continues the search and -1 continues execution.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS *p0);

	/// <summary>
	/// terminate ends the program abnormally and does not return to its caller.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void terminate();

	/// <summary>
	/// memcpy copies p2 bytes from p1 to p0 and returns p0. Its result is undefined when the two
	/// ranges overlap, so overlapping copies need memmove.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void *memcpy(void *p0, void *p1, uint p2);
}
