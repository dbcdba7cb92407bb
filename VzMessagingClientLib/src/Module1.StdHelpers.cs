/*
 * Helpers that work on native container and message objects through raw pointers and fixed byte
 * offsets. They cover element construction and copying, iterator comparison and stepping, access
 * to list and tree node links, and reading or writing fields on message and response objects. Many
 * of them only return an argument or have empty bodies, so calling them has no effect. Real work
 * is handed to other Module1 members such as bqm, brt, cbv and ccm. Iterators are plain structs
 * whose position is an int at offset 0, 4 or 8, so comparing or stepping one is integer arithmetic
 * on that field. Apart from the null checks in the construct helpers, no pointer is validated, so
 * callers must pass live objects of the right layout.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WinWELNEFENCommon.Utilities;

internal partial class Module1
{
	/// <summary>
	/// Empty body: nothing is released here, so the entity the pointer refers to stays owned by
	/// whoever allocated it.
	/// </summary>
	internal unsafe static void DestroyEntityPointer(mimetic.MimeEntity*** _Ptr)
	{
	}

	/// <summary>
	/// Identity helper. The pointer comes back unchanged and nothing is read through it.
	/// </summary>
	internal unsafe static byte* ForwardByte(byte* _Val)
	{
		return _Val;
	}

	internal unsafe static void ConstructByte(std.gh* _Alval, byte* _Pdest, byte* _Src)
	{
		// A null destination is skipped silently rather than dereferenced. Only in the non-null
		// case is one byte copied from _Src.
		if (_Pdest == null)
		{
			return;
		}
		*_Pdest = *_Src;
	}

	/// <summary>
	/// Same contract as ConstructByte: null _Ptr means no write, otherwise a single byte is copied.
	/// _Alval is never read.
	/// </summary>
	internal unsafe static void ConstructCharValue(std.gh* _Alval, byte* _Ptr, byte* _Val)
	{
		if (_Ptr == null)
		{
			return;
		}
		*_Ptr = *_Val;
	}

	/// <summary>
	/// Empty body: destroying a byte needs no cleanup, and the allocator argument is unused.
	/// </summary>
	internal unsafe static void DestroyByte(std.gh* allocator, byte* _Ptr)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNotLess(std.fp* self, std.fp* _Right)
	{
		// Both sides are read as the int at offset 0 and compared as unsigned, so a value with the
		// top bit set counts as large. For example, 0xFFFFFFFF versus 1 gives true.
		return !((uint)(*(int*)self) < (uint)(*(int*)_Right));
	}

	internal unsafe static int IteratorDifference(std.gm* self, std.gm* _Right)
	{
		// The result is the difference of the ints at offset 8, computed in uint and cast back to
		// int, so wraparound turns into a negative result. For example, 3 minus 5 becomes
		// 0xFFFFFFFE, which returns -2.
		return (int)((uint)(*(int*)((long)self + 8L)) - (uint)(*(int*)((long)_Right + 8L)));
	}

	internal unsafe static std.gf* SubtractOffset(std.gf* self, int _Off)
	{
		*(int*)((long)self + 8L) -= (int)_Off;
		// Steps the position field at offset 8 back by _Off in place and returns the same pointer,
		// so calls can be chained. A negative _Off moves it forward.
		return self;
	}

	/// <summary>
	/// Empty body: no compatibility check is made, so iterators over different containers are not
	/// rejected here.
	/// </summary>
	internal unsafe static void CheckCompatible(std.gm* left, std.gm* right)
	{
	}

	internal unsafe static byte* ForwardByteArgument(byte* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// On equal values _Left wins because the test is &gt;=. The result is one of the two input
	/// pointers, not a copy of the value.
	/// </summary>
	internal unsafe static int* MaxOf(int* _Left, int* _Right)
	{
		if (*_Left >= *_Right)
		{
			return _Left;
		}
		return _Right;
	}

	internal unsafe static std.ai* ReplaceStringRange(std.ai* self, std.am _First, std.am _Last, std.fi _First2, std.fi _Last2)
	{
		// Passes straight through to bqm with a default input_iterator_tag, which selects bqm's
		// overload for single-pass ranges.
		return bqm(self, _First, _Last, _First2, _Last2, default(std.input_iterator_tag));
	}

	internal unsafe static void FillEntityPointers(mimetic.MimeEntity*** _Dest, uint _Count, mimetic.MimeEntity*** _Val)
	{
		// A count of zero returns before any write. This guard is what lets the do/while below
		// assume at least one pass.
		if (_Count == 0U)
		{
			return;
		}
		// Copies the 32-bit value at _Val into each of _Count consecutive slots, one element per
		// pass. For example, with _Count = 3 three slots are written and _Dest ends three elements
		// past where it started.
		do
		{
			*(int*)_Dest = *(int*)_Val;
			_Count -= 1U;
			// 4 / 4 evaluates to 1, so the pointer advances by exactly one element each pass.
			_Dest += 4 / 4;
		}
		while (_Count > 0U);
	}

	/// <summary>
	/// Identity helper. It returns _Arg unchanged and does no move or copy of the byte.
	/// </summary>
	internal unsafe static byte* MoveByte(byte* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructByteValue(std.gh* _Alval, byte* _Ptr, byte* _Val)
	{
		// Null _Ptr is a no-op. Otherwise one byte is copied, as in ConstructByte and
		// ConstructCharValue.
		if (_Ptr == null)
		{
			return;
		}
		*_Ptr = *_Val;
	}

	/// <summary>
	/// Same one-byte copy as ConstructByte, but with no allocator argument.
	/// </summary>
	internal unsafe static void ConstructChar(byte* _Ptr, byte* _Val)
	{
		if (_Ptr == null)
		{
			return;
		}
		*_Ptr = *_Val;
	}

	/// <summary>
	/// Empty body: destroying a char needs no cleanup.
	/// </summary>
	internal unsafe static void DestroyChar(byte* _Ptr)
	{
	}

	internal unsafe static mimetic.Field* AllocateFields(std.hd* self, uint _Count)
	{
		// Hands the element count to bqw with a second argument of 0. The self allocator is never
		// read.
		return bqw(_Count, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.gm* self, std.gm* _Right)
	{
		// Iterators are equal here when their ints at offset 8 differ in no way. Nothing else in
		// the objects is compared.
		return *(int*)((long)self + 8L) != *(int*)((long)_Right + 8L);
	}

	internal unsafe static uint MaxSize(std.ga* allocator)
	{
		// Returns the constant 134217727 (2^27 - 1) whatever allocator is passed.
		return 134217727U;
	}

	internal unsafe static mimetic.Field** AllocateFieldPointers(std.hj* self, uint _Count)
	{
		// Allocation is handed to bqx with the count and 0. self is ignored, as in AllocateFields.
		return bqx(_Count, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.gm* self, std.gm* _Right)
	{
		// Equality looks only at the int at offset 8, matching IteratorNotEqual.
		return *(int*)((long)self + 8L) == *(int*)((long)_Right + 8L);
	}

	internal unsafe static uint MaxSize(std.hd* allocator)
	{
		// Returns the same constant limit as the other MaxSize overload. The allocator is not
		// read.
		return 134217727U;
	}

	internal unsafe static void ConstructField(std.hd* _Alval, mimetic.Field* _Pdest, mimetic.Field* _Src)
	{
		// A null _Pdest skips construction. Otherwise dag builds the field at _Pdest from _Src.
		if (_Pdest == null)
		{
			return;
		}
		dag(_Pdest, _Src);
	}

	/// <summary>
	/// Returns the tag pointer it was given. The iterator argument only chooses this overload.
	/// </summary>
	internal unsafe static std.random_access_iterator_tag* IteratorCategory(std.random_access_iterator_tag* self, std.gf* iterator)
	{
		return self;
	}

	internal unsafe static void RotateRange(std.fs _First, std.fs _Mid, std.fs _Last, std.random_access_iterator_tag tag)
	{
		// The random-access tag only selects this overload. The rotation itself is done by brg
		// with two trailing zero arguments.
		brg(_First, _Mid, _Last, 0, 0);
	}

	/// <summary>
	/// Moves the position field at offset 8 forward by _Off. A negative _Off steps back, so this
	/// mirrors SubtractOffset.
	/// </summary>
	internal unsafe static void AdvanceIterator(std.gf* _Where, int _Off)
	{
		*(int*)((long)_Where + 8L) += (int)_Off;
	}

	internal unsafe static mimetic.Field** CopyFieldPointers(mimetic.Field** _First, mimetic.Field** _Last, mimetic.Field** _Dest, std.hj* _Al)
	{
		// The element count is (_Last - _First) >> 2 and the byte count is that count times 4.
		// memmove allows the ranges to overlap. The result is _Dest advanced by the same number of
		// bytes; for example, a 12-byte range moves 3 entries and returns _Dest + 12.
		return (mimetic.Field**)((byte*)memmove(_Dest, _First, (uint)((int)((byte*)_Last - (byte*)_First >> 2) * 4)) + (int)((byte*)_Last - (byte*)_First >> 2) * 4);
	}

	/// <summary>
	/// Empty body: destroying plain pointers needs no cleanup, and the pointed-to fields are not
	/// freed.
	/// </summary>
	internal unsafe static void DestroyFieldPointers(mimetic.Field** _First, mimetic.Field** _Last, std.hj* _Al)
	{
	}

	internal unsafe static void ConstructFieldValue(std.hd* _Alval, mimetic.Field* _Ptr, mimetic.Field* _Val)
	{
		// Null _Ptr is skipped. Otherwise this is the same dag call as ConstructField.
		if (_Ptr == null)
		{
			return;
		}
		dag(_Ptr, _Val);
	}

	internal unsafe static std.ai* ReplaceString(std.ai* self, uint _Off, uint _N0, std.ai* _Right)
	{
		// Passes to bqy with source offset 0 and count uint.MaxValue. Those two values ask for the
		// whole of _Right, from its start.
		return bqy(self, _Off, _N0, _Right, 0U, uint.MaxValue);
	}

	/// <summary>
	/// The container pointer is stored at offset 0 and the index at offset 4.
	/// DequeIteratorDifference and AdvanceIterator for this type read only the offset-4 field.
	/// </summary>
	internal unsafe static std.fs* InitDequeIterator(std.fs* self, uint _Off, std._Container_base12* _Pdeque)
	{
		*(std._Container_base12**)self = _Pdeque;
		*(int*)((long)self + 4L) = (int)_Off;
		return self;
	}

	/// <summary>
	/// Same layout as the std.fs overload: container at offset 0, index at offset 4.
	/// </summary>
	internal unsafe static std.ik* InitDequeIterator(std.ik* self, uint _Off, std._Container_base12* _Pdeque)
	{
		*(std._Container_base12**)self = _Pdeque;
		*(int*)((long)self + 4L) = (int)_Off;
		return self;
	}

	/// <summary>
	/// Before brt runs, the object is reset to an empty starting state: 15 at offset 20, 0 at
	/// offset 16 and a zero first byte. brt then fills it from the range.
	/// </summary>
	internal unsafe static std.ai* ConstructStringFromRange(std.ai* self, std.fi _First, std.fi _Last)
	{
		*(int*)((long)self + 20L) = 15;
		*(int*)((long)self + 16L) = 0;
		*(sbyte*)self = 0;
		brt(self, _First, _Last, default(std.forward_iterator_tag));
		return self;
	}

	internal unsafe static int* IntValueType(std.fs iterator)
	{
		// Always returns null. Only the return type carries meaning, for overload selection by
		// callers.
		return null;
	}

	internal unsafe static mimetic.Field* FieldValueType(std.fs iterator)
	{
		return null;
	}

	/// <summary>
	/// Adds the distance between the two offset-8 fields to *_Off instead of overwriting it, so
	/// repeated calls accumulate. The subtraction wraps like IteratorDifference.
	/// </summary>
	internal unsafe static void AddDistance(std.gf* _First, std.gf* _Last, int* _Off, std.random_access_iterator_tag tag)
	{
		*_Off += (int)((uint)(*(int*)((long)_Last + 8L)) - (uint)(*(int*)((long)_First + 8L)));
	}

	internal unsafe static void AdvanceIterator(std.gf* _Where, int _Off, std.random_access_iterator_tag tag)
	{
		*(int*)((long)_Where + 8L) += (int)_Off;
	}

	internal unsafe static std._Scalar_ptr_iterator_tag PointerCategory(mimetic.Field** first, mimetic.Field** last)
	{
		// Returns a default tag value. Its type is what MoveFieldPointers and DestroyFieldPointers
		// use to pick their overloads.
		return default(std._Scalar_ptr_iterator_tag);
	}

	internal unsafe static mimetic.Field** MoveFieldPointers(mimetic.Field** _First, mimetic.Field** _Last, mimetic.Field** _Dest, std.hj* allocator, std._Scalar_ptr_iterator_tag tag)
	{
		// Identical arithmetic to CopyFieldPointers. It returns the end of the written range in
		// _Dest.
		return (mimetic.Field**)((byte*)memmove(_Dest, _First, (uint)((int)((byte*)_Last - (byte*)_First >> 2) * 4)) + (int)((byte*)_Last - (byte*)_First >> 2) * 4);
	}

	internal unsafe static mimetic.Field** FieldPointerValueType(mimetic.Field** iterator)
	{
		return null;
	}

	internal unsafe static void DestroyFieldPointers(mimetic.Field** _First, mimetic.Field** _Last, std.hj* _Al, std._Scalar_ptr_iterator_tag tag)
	{
	}

	internal unsafe static int IteratorDifference(std.gf* self, std.gm* _Right)
	{
		// Mixed-type overload: it subtracts the offset-8 fields of the two iterator types with the
		// same uint wraparound.
		return (int)((uint)(*(int*)((long)self + 8L)) - (uint)(*(int*)((long)_Right + 8L)));
	}

	internal unsafe static int DequeIteratorDifference(std.fs* self, std.ik* _Right)
	{
		// Deque iterators keep their index at offset 4, so the difference uses that field. For
		// example, indices 10 and 7 give 3.
		return (int)((uint)(*(int*)((long)self + 4L)) - (uint)(*(int*)((long)_Right + 4L)));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.ik* self, std.ik* _Right)
	{
		// Equal when the offset-4 indices match. The container pointer at offset 0 is not
		// compared.
		return *(int*)((long)self + 4L) == *(int*)((long)_Right + 4L);
	}

	internal unsafe static std.fs* AdvanceIterator(std.fs* self, int _Off)
	{
		*(int*)((long)self + 4L) += (int)_Off;
		return self;
	}

	internal unsafe static int DequeIteratorDifference(std.ik* self, std.ik* _Right)
	{
		return (int)((uint)(*(int*)((long)self + 4L)) - (uint)(*(int*)((long)_Right + 4L)));
	}

	internal unsafe static std.ik* AdvanceIterator(std.ik* self, int _Off)
	{
		*(int*)((long)self + 4L) += (int)_Off;
		return self;
	}

	internal unsafe static void FillFieldPointers(mimetic.Field** _Dest, uint _Count, mimetic.Field** _Val)
	{
		// Zero count returns without writing, just as in FillEntityPointers.
		if (_Count == 0U)
		{
			return;
		}
		do
		{
			*(int*)_Dest = *(int*)_Val;
			_Count -= 1U;
			_Dest += 4 / 4;
		}
		while (_Count > 0U);
	}

	internal unsafe static mimetic.Field* ForwardField(mimetic.Field* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Writes the enum's int value into the message at byte offset 252. Nothing else in the message
	/// changes.
	/// </summary>
	internal unsafe static void SetMessageSource(WELNEFENMessage* message, MessageSourceEnum eMessageSource)
	{
		*(int*)((long)message + 252L) = (int)eMessageSource;
	}

	/// <summary>
	/// Stores the double at byte offset 176 of the message.
	/// </summary>
	internal unsafe static void SetMessageTime(WELNEFENMessage* message, double messageTime)
	{
		*(double*)((long)message + 176L) = messageTime;
	}

	/// <summary>
	/// Stores the enum's int value at byte offset 420.
	/// </summary>
	internal unsafe static void SetMessageType(WELNEFENMessage* message, MessageTypeEnum eMessageType)
	{
		*(int*)((long)message + 420L) = (int)eMessageType;
	}

	internal static void LogMessage(string s)
	{
		// Debug.WriteLine is compiled in only when DEBUG is defined. Logger.Log runs in every
		// build.
		Debug.WriteLine(s);
		Logger.Log(new LogEntry(s));
	}

	internal unsafe static std.jt* BeginIterator(std.js* self, std.jt* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal unsafe static std.jt* InitIterator(std.jt* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENXconvListResponse** IteratorValue(std.jt* self)
	{
		// Follows the node pointer held in the iterator and skips 8 bytes of links to reach the
		// stored value. NodeValue uses the same offset.
		return (WELNEFENXconvListResponse**)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.ju* self, std.ju* _Right)
	{
		// List iterators compare only the node pointer at offset 0.
		return *(int*)self != *(int*)_Right;
	}

	internal unsafe static std.jw* BeginIterator(std.jv* self, std.jw* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal unsafe static std.jw* InitIterator(std.jw* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENXconvFetchResponse** IteratorValue(std.jw* self)
	{
		// Same +8 node layout as the list-response iterator, here for fetch-response nodes.
		return (WELNEFENXconvFetchResponse**)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.jx* self, std.jx* _Right)
	{
		return *(int*)self != *(int*)_Right;
	}

	internal unsafe static std.gj* InitAllocator(std.gj* self)
	{
		return self;
	}

	internal unsafe static void FreeHead(std.ke* self)
	{
		// Frees the block whose pointer sits at offset 0 of self. Any other nodes are not touched.
		delete(*(void**)self);
	}

	internal unsafe static std.kf._Node** NextNode(std.kf._Node* _Pnode)
	{
		// The next link is the node's first field, so this returns the node address reinterpreted
		// as a link slot.
		return (std.kf._Node**)_Pnode;
	}

	internal unsafe static std.jy* InitAllocator(std.jy* self)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.jy* InitAllocator(std.jy* self, std.jy* other)
	{
		return self;
	}

	internal unsafe static std.jt* InitIterator(std.jt* self, std.kf._Node* _Pnode, std.ke* _Plist)
	{
		*(std.kf._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.ju* InitIterator(std.ju* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENXconvListResponse** IteratorValue(std.ju* self)
	{
		return (WELNEFENXconvListResponse**)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.ju* self, std.ju* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	internal unsafe static void FreeHead(std.kg* self)
	{
		delete(*(void**)self);
	}

	internal unsafe static std.kh._Node** NextNode(std.kh._Node* _Pnode)
	{
		return (std.kh._Node**)_Pnode;
	}

	internal unsafe static std.kb* InitAllocator(std.kb* self)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.kb* InitAllocator(std.kb* self, std.kb* other)
	{
		return self;
	}

	internal unsafe static std.jw* InitIterator(std.jw* self, std.kh._Node* _Pnode, std.kg* _Plist)
	{
		*(std.kh._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.jx* InitIterator(std.jx* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENXconvFetchResponse** IteratorValue(std.jx* self)
	{
		return (WELNEFENXconvFetchResponse**)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.jx* self, std.jx* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	internal unsafe static std.kf._Node** PreviousNode(std.kf._Node* _Pnode)
	{
		// The previous link sits 4 bytes into the node, after the next link at 0 and before the
		// value at 8.
		return (std.kf._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static WELNEFENXconvListResponse** NodeValue(std.kf._Node* _Pnode)
	{
		return (WELNEFENXconvListResponse**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.kf* InitValues(std.kf* self, std.jy* _Al)
	{
		return self;
	}

	internal unsafe static void DeallocateNode(std.ki* self, std.kf._Node* _Ptr, uint count)
	{
		// Frees _Ptr regardless of count, so a count above one frees only the single block.
		delete(_Ptr);
	}

	internal unsafe static std.kf._Node* AllocateNode(std.ki* self, uint _Count)
	{
		// Node memory comes from buq with the count and 0. self is ignored.
		return buq(_Count, 0);
	}

	internal unsafe static std.ju* InitIterator(std.ju* self, std.kf._Node* _Pnode, std.ke* _Plist)
	{
		*(std.kf._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.kj* InitIterator(std.kj* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static std.kh._Node** PreviousNode(std.kh._Node* _Pnode)
	{
		return (std.kh._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static WELNEFENXconvFetchResponse** NodeValue(std.kh._Node* _Pnode)
	{
		return (WELNEFENXconvFetchResponse**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.kh* InitValues(std.kh* self, std.kb* _Al)
	{
		return self;
	}

	internal unsafe static void DeallocateNode(std.kk* self, std.kh._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static std.kh._Node* AllocateNode(std.kk* self, uint _Count)
	{
		// Same as the other AllocateNode overload, but through but.
		return but(_Count, 0);
	}

	internal unsafe static std.jx* InitIterator(std.jx* self, std.kh._Node* _Pnode, std.kg* _Plist)
	{
		*(std.kh._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.kl* InitIterator(std.kl* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static std.kj* InitIterator(std.kj* self, std.kf._Node* _Pnode, std.ke* _Plist)
	{
		*(std.kf._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.kl* InitIterator(std.kl* self, std.kh._Node* _Pnode, std.kg* _Plist)
	{
		*(std.kh._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static void AssignRange(std.fu* self, std.fh _First, std.fh _Last)
	{
		// Delegates to bux with an input_iterator_tag, selecting its single-pass assign path.
		bux(self, _First, _Last, default(std.input_iterator_tag));
	}

	internal unsafe static void AssignRange(std.ft* self, std.fq _First, std.fq _Last)
	{
		buy(self, _First, _Last, default(std.input_iterator_tag));
	}

	/// <summary>
	/// Empty body: no destructor runs for the node at _Pdest.
	/// </summary>
	internal unsafe static void DestroyNodeAt(std.ki* _Alval, std.kf._Node* _Pdest)
	{
	}

	internal unsafe static std.ki* InitNodeAllocator(std.ki* self, std.jy* other)
	{
		return self;
	}

	internal unsafe static void DestroyNodeAt(std.kk* _Alval, std.kh._Node* _Pdest)
	{
	}

	internal unsafe static std.kk* InitNodeAllocator(std.kk* self, std.kb* other)
	{
		return self;
	}

	internal unsafe static void DestroyNode(std.ki* self, std.kf._Node* _Ptr)
	{
	}

	internal unsafe static void DestroyNode(std.kk* self, std.kh._Node* _Ptr)
	{
	}

	internal unsafe static std.bidirectional_iterator_tag* IteratorCategory(std.bidirectional_iterator_tag* self, std.fh* iterator)
	{
		return self;
	}

	internal unsafe static void DestroyNodePointer(std.kf._Node* _Ptr)
	{
	}

	internal unsafe static void DestroyNodePointer(std.kh._Node* _Ptr)
	{
	}

	internal unsafe static void InsertRange(std.fu* self, std.fo _Where, std.fh _First, std.fh _Last)
	{
		// Delegates to bvc with a forward_iterator_tag so its multi-pass insert path is used.
		bvc(self, _Where, _First, _Last, default(std.forward_iterator_tag));
	}

	internal unsafe static std.ai* IteratorValue(std.fh* self)
	{
		// The value is 8 bytes past the node pointer stored in the iterator.
		return (std.ai*)((byte*)(*(int*)self) + 8);
	}

	internal unsafe static void SetMessageSize(WELNEFENMessage* message, int messageSize)
	{
		*(int*)((long)message + 244L) = messageSize;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasImageData(WELNEFENMessageResponseImpl* self)
	{
		// Each presence flag is one byte; any non-zero byte counts as true. Image is at offset
		// 520, audio at 521 and video at 522.
		return (byte)(*(sbyte*)((long)self + 520L)) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasAudioData(WELNEFENMessageResponseImpl* self)
	{
		return (byte)(*(sbyte*)((long)self + 521L)) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasVideoData(WELNEFENMessageResponseImpl* self)
	{
		return (byte)(*(sbyte*)((long)self + 522L)) != 0;
	}

	internal unsafe static int GetImageDataSize(WELNEFENMessageResponseImpl* self)
	{
		// The three sizes are consecutive ints: image at 508, audio at 512, video at 516. They are
		// returned as stored, whatever the matching Has flag says.
		return *(int*)((long)self + 508L);
	}

	internal unsafe static int GetAudioDataSize(WELNEFENMessageResponseImpl* self)
	{
		return *(int*)((long)self + 512L);
	}

	internal unsafe static int GetVideoDataSize(WELNEFENMessageResponseImpl* self)
	{
		return *(int*)((long)self + 516L);
	}

	internal unsafe static void ClearList(std.ks* self)
	{
		// Casts the list to the std.ku layout and lets byn do the clearing.
		byn((std.ku*)self);
	}

	internal unsafe static std.kt* BeginIterator(std.kr* self, std.kt* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	[SpecialName]
	internal unsafe static std.ks* AssignList(std.ks* self, std.ks* _Right)
	{
		// Assignment is done by byx on the std.ku view of both sides. self is returned so
		// assignments can be chained.
		byx((std.ku*)self, (std.ku*)_Right);
		return self;
	}

	internal unsafe static std.kt* InitIterator(std.kt* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENFlags* IteratorValue(std.kt* self)
	{
		return (WELNEFENFlags*)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.ko* self, std.ko* _Right)
	{
		return *(int*)self != *(int*)_Right;
	}

	internal unsafe static std.ko* BeginIterator(std.kr* self, std.ko* result)
	{
		*(int*)result = *(int*)self;
		return result;
	}

	internal unsafe static void FreeHead(std.ky* self)
	{
		delete(*(void**)self);
	}

	internal unsafe static std.kz._Node** NextNode(std.kz._Node* _Pnode)
	{
		return (std.kz._Node**)_Pnode;
	}

	internal unsafe static std.kv* InitAllocator(std.kv* self)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.kv* InitAllocator(std.kv* self, std.kv* other)
	{
		return self;
	}

	internal unsafe static void FreeHead(std.ld* self)
	{
		// Unlike the other FreeHead overloads, the pointer to free is read from offset 4, where
		// the tree's head node is kept.
		delete(*(void**)((long)self + 4L));
	}

	internal unsafe static std.la* InitAllocator(std.la* self)
	{
		return self;
	}

	internal unsafe static std.kt* InitIterator(std.kt* self, std.kz._Node* _Pnode, std.ky* _Plist)
	{
		*(std.kz._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.ko* InitIterator(std.ko* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static WELNEFENFlags* IteratorValue(std.ko* self)
	{
		return (WELNEFENFlags*)((byte*)(*(int*)self) + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.ko* self, std.ko* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	internal unsafe static std.kz._Node** PreviousNode(std.kz._Node* _Pnode)
	{
		return (std.kz._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static WELNEFENFlags* NodeValue(std.kz._Node* _Pnode)
	{
		return (WELNEFENFlags*)((byte*)_Pnode + 8);
	}

	internal unsafe static std.kz* InitValues(std.kz* self, std.kv* _Al)
	{
		return self;
	}

	internal unsafe static void DeallocateNode(std.le* self, std.kz._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static std.kz._Node* AllocateNode(std.le* self, uint _Count)
	{
		// Node memory for this list comes from cba with the count and 0.
		return cba(_Count, 0);
	}

	internal unsafe static std.lf* BeginIterator(std.ku* self, std.lf* result)
	{
		*(int*)result = *(int*)((long)self + 4L);
		return result;
	}

	internal unsafe static std.kq* KeyComparer(std.ku* self, std.kq* result)
	{
		// result is returned without being written, so the comparer object is left as the caller
		// set it up.
		return result;
	}

	[SpecialName]
	internal unsafe static std.la* InitAllocator(std.la* self, std.la* other)
	{
		return self;
	}

	internal unsafe static void DeallocateNode(std.lg* self, std.lh._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static std.ko* InitIterator(std.ko* self, std.kz._Node* _Pnode, std.ky* _Plist)
	{
		*(std.kz._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.li* InitIterator(std.li* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static uint TreeSize(std.ku* self)
	{
		// The element count lives at offset 8 of the tree.
		return (uint)(*(int*)((long)self + 8L));
	}

	internal unsafe static std.lh._Node** LeftmostNode(std.ku* self)
	{
		// The head node's left link (offset 0) holds the leftmost node. Its parent link (+4) holds
		// the root and its right link (+8) the rightmost.
		return (std.lh._Node**)(*(byte**)((long)self + 4L));
	}

	internal unsafe static std.lh._Node** RightmostNode(std.ku* self)
	{
		return (std.lh._Node**)(*(byte**)((long)self + 4L) + 8);
	}

	internal unsafe static std.lh._Node** RootNode(std.ku* self)
	{
		return (std.lh._Node**)(*(byte**)((long)self + 4L) + 4);
	}

	internal unsafe static sbyte* NodeColor(std.lh._Node* _Pnode)
	{
		// Each tree node holds a colour byte at offset 68 and a nil-marker byte at 69, after the
		// value that starts at offset 12.
		return (sbyte*)((byte*)_Pnode + 68);
	}

	internal unsafe static sbyte* NodeIsNil(std.lh._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 69);
	}

	internal unsafe static std.lh._Node** LeftNode(std.lh._Node* _Pnode)
	{
		// Node links: left at offset 0, parent at 4, right at 8.
		return (std.lh._Node**)_Pnode;
	}

	internal unsafe static std.lh._Node** ParentNode(std.lh._Node* _Pnode)
	{
		return (std.lh._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static std.lh._Node** RightNode(std.lh._Node* _Pnode)
	{
		return (std.lh._Node**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.lh* InitValues(std.lh* self, std.kq* _Parg, std.la* _Al)
	{
		return self;
	}

	internal unsafe static std.lh._Node* AllocateNode(std.lg* self, uint _Count)
	{
		// Tree node memory comes from cbg with the count and 0.
		return cbg(_Count, 0);
	}

	internal unsafe static std.li* InitIterator(std.li* self, std.kz._Node* _Pnode, std.ky* _Plist)
	{
		*(std.kz._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.lf* InitIterator(std.lf* self, std.lh._Node* _Pnode, std.ld* _Plist)
	{
		*(std.lh._Node**)self = _Pnode;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEqual(std.kp* self, std.kp* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEqual(std.kp* self, std.kp* _Right)
	{
		return *(int*)self != *(int*)_Right;
	}

	internal unsafe static void EraseSubtree(std.ku* self, std.lh._Node* _Rootnode)
	{
		std.lh._Node* _ptr = _Rootnode;
		// The loop stops once the current node's nil byte is non-zero. Right subtrees are erased
		// by recursion, while left children are walked iteratively. This keeps the recursion depth
		// to the length of right-hand paths.
		while ((byte)(*((sbyte*)_Rootnode + 69)) == 0)
		{
			EraseSubtree(self, *(std.lh._Node**)((byte*)_ptr + 8));
			// The left child must be read before the node is deleted, because its link lives
			// inside the freed block.
			_ptr = *(std.lh._Node**)_ptr;
			std.lj* value = (std.lj*)((byte*)_Rootnode + 12);
			// The value at offset 12 is torn down by cbv before the node memory itself is freed.
			cbv((std.lm*)value);
			delete(_Rootnode);
			_Rootnode = _ptr;
		}
	}

	internal unsafe static std.lj* TreeNodeValue(std.lh._Node* _Pnode)
	{
		return (std.lj*)((byte*)_Pnode + 12);
	}

	internal unsafe static std.lk* InitComparer(std.lk* self, std.kq _Parg)
	{
		return self;
	}

	internal unsafe static std.kp* InitIterator(std.kp* self, std.lh._Node* _Pnode, std.ld* _Plist)
	{
		*(std.lh._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static std.kp* UncheckedBegin(std.kp* self)
	{
		// cau does the work on the std.ll view of self, and self is returned.
		cau((std.ll*)self);
		return self;
	}

	internal unsafe static std.lh._Node* IteratorNode(std.ll* self)
	{
		return *(std.lh._Node**)self;
	}

	internal unsafe static std.ll* InitIterator(std.ll* self, std.lh._Node* _Pnode, std.ld* _Plist)
	{
		*(std.lh._Node**)self = _Pnode;
		return self;
	}

	internal unsafe static void AssignRange(std.fu* self, std.fo _First, std.fo _Last)
	{
		// Delegates to cbk with an input_iterator_tag.
		cbk(self, _First, _Last, default(std.input_iterator_tag));
	}

	internal unsafe static void InsertRange(std.kr* self, std.ko _Where, std.ko _First, std.ko _Last)
	{
		// cbm performs the insertion with a forward_iterator_tag, so it can pass over the range
		// more than once.
		cbm(self, _Where, _First, _Last, default(std.forward_iterator_tag));
	}

	internal unsafe static void AssignRange(std.kr* self, std.ko _First, std.ko _Last)
	{
		// cbn performs the assignment with an input_iterator_tag.
		cbn(self, _First, _Last, default(std.input_iterator_tag));
	}

	internal unsafe static void DestroyNodeAt(std.le* _Alval, std.kz._Node* _Pdest)
	{
	}

	internal unsafe static std.le* InitNodeAllocator(std.le* self, std.kv* other)
	{
		return self;
	}

	internal unsafe static void SwapChars(sbyte* _Left, sbyte* _Right)
	{
		// Exchanges the two bytes through a temporary. Passing the same pointer twice leaves the
		// byte unchanged.
		sbyte _Sva = *_Left;
		*_Left = *_Right;
		*_Right = _Sva;
	}

	internal unsafe static std.lj* MoveString(std.lj* _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyStringAt(std.la* _Alval, std.lj* _Pdest)
	{
		// Destruction goes through cbv. The allocator argument is never read.
		cbv((std.lm*)_Pdest);
	}

	internal unsafe static std.lg* InitNodeAllocator(std.lg* self, std.la* other)
	{
		return self;
	}

	internal unsafe static void DestroyNode(std.le* self, std.kz._Node* _Ptr)
	{
	}

	internal unsafe static void DestroyStringValue(std.la* self, std.lj* _Ptr)
	{
		cbv((std.lm*)_Ptr);
	}

	internal unsafe static std.bidirectional_iterator_tag* IteratorCategory(std.bidirectional_iterator_tag* self, std.ko* iterator)
	{
		return self;
	}

	internal unsafe static sbyte* ForwardChar(sbyte* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.lj* ForwardString(std.lj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructString(std.la* _Alval, std.lj* _Pdest, std.lj* _Src)
	{
		if (_Pdest == null)
		{
			return;
		}
		// A null _Pdest is skipped. Otherwise ccm builds the destination from two parts of the
		// source: the one at offset 0 and the one at offset 28.
		ccm((std.lm*)_Pdest, (std.ai*)_Src, (std.ai*)((byte*)_Src + 28));
	}

	internal unsafe static void DestroyNodePointer(std.kz._Node* _Ptr)
	{
	}

	internal unsafe static void DestroyString(std.lj* _Ptr)
	{
		cbv((std.lm*)_Ptr);
	}

	internal unsafe static void* DeleteString(std.lj* self, uint _Flags)
	{
		cbv((std.lm*)self);
		// Bit 0 of _Flags decides whether memory is freed after destruction. With flags 0, only
		// cbv runs and the block stays allocated.
		if ((_Flags & 1U) != 0U)
		{
			delete(self);
		}
		return self;
	}

	internal unsafe static void DestructString(std.lj* self)
	{
		cbv((std.lm*)self);
	}

	internal unsafe static std.kz._Node* IteratorNode(std.li* self)
	{
		return *(std.kz._Node**)self;
	}

	internal unsafe static uint MaxSize(std.kr* self)
	{
		// Returns the constant 1073741823 (2^30 - 1) whatever self holds.
		return 1073741823U;
	}
}
