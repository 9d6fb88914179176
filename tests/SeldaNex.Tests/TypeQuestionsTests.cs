/*
 * Tests of SeldaNex's type questions: whether a .NET parameter accepts a storage kind, another
 * .NET type or a vector, and the rank the call returns. The ranks checked are 0 for identical
 * types, 20 for int to long and for long to double, 30 for int to char, and 100 for string to
 * object. User-defined operators add 1000 to the rank of whatever built-in conversion follows
 * them.
 */
using System;
using System.Collections;
using Xunit;
using SN = SeldaNex.SeldaNex;

namespace SeldaNex.Tests
{
	/// <summary>
	/// Money converts implicitly from int and string and to long, but only explicitly to int. This
	/// lets the tests tell the two kinds of operator apart and see an operator chained with
	/// built-in widening.
	/// </summary>
	public struct Money
	{
		public static implicit operator Money(int value) { return new Money(); }
		public static implicit operator Money(string value) { return new Money(); }
		public static implicit operator long(Money money) { return 0; }
		public static explicit operator int(Money money) { return 0; }
	}

	public class TypeQuestionsTests
	{
		/// <summary>
		/// Every call writes its rank here, so each rank assertion checks the call just before it.
		/// xUnit builds a new instance for each test.
		/// </summary>
		int rank;

		bool accepts(Type parameter, Type argument, bool isExplicit = false)
		{
			return SN.isAssignableFrom(parameter, argument, isExplicit, out rank);
		}

		[Fact]
		public void parameter_accepts_storage_kinds_and_types()
		{
			Assert.True(SN.isAssignableFrom(typeof(int), StorageAttr.Numeric, false, false, out rank));
			Assert.True(SN.isAssignableFrom(typeof(string), StorageAttr.Alpha, false, false, out rank));
			Assert.False(SN.isAssignableFrom(typeof(int), StorageAttr.Date, false, false, out rank));
			Assert.True(accepts(typeof(double), typeof(long)));
			Assert.Equal(20, rank);
			Assert.False(accepts(typeof(int), typeof(double)));
			Assert.True(accepts(typeof(int), typeof(double), true));
		}

		[Fact]
		public void numeric_widening_ranks_by_distance_and_never_narrows_implicitly()
		{
			Assert.True(accepts(typeof(int), typeof(int)));
			Assert.Equal(0, rank);
			Assert.True(accepts(typeof(object), typeof(string)));
			Assert.Equal(100, rank);
			Assert.True(accepts(typeof(long), typeof(int)));
			Assert.Equal(20, rank);
			Assert.False(accepts(typeof(int), typeof(long)));
			Assert.True(accepts(typeof(char), typeof(int)));
			Assert.Equal(30, rank);
		}

		[Fact]
		public void user_defined_operators_convert_with_their_rank()
		{
			Assert.True(accepts(typeof(Money), typeof(int)));	// a later operator that fails keeps the match
			Assert.True(accepts(typeof(Money), typeof(short)));	// the parameter takes the argument
			Assert.True(accepts(typeof(double), typeof(Money)));
			// 1020 is the Money-to-long operator's 1000 plus 20 for widening long to double. Asked
			// explicitly for int, the explicit operator reaches int directly and ranks 1000.
			Assert.Equal(1020, rank);
			Assert.False(accepts(typeof(int), typeof(Money)));
			Assert.True(accepts(typeof(int), typeof(Money), true));
			Assert.Equal(1000, rank);
		}

		[Fact]
		public void enums_cast_to_and_from_numbers_only_explicitly()
		{
			Assert.False(accepts(typeof(int), typeof(DayOfWeek)));
			Assert.True(accepts(typeof(int), typeof(DayOfWeek), true));
			// Explicit casts link enums and numbers both ways, but a string never converts to an
			// enum, even explicitly.
			Assert.True(accepts(typeof(DayOfWeek), typeof(long), true));
			Assert.False(accepts(typeof(DayOfWeek), typeof(string), true));
			Assert.True(accepts(typeof(object), typeof(DayOfWeek)));
		}

		[Fact]
		public void by_ref_matches_by_ref_only()
		{
			Type intRef = typeof(int).MakeByRefType();
			Assert.True(accepts(intRef, intRef));
			Assert.False(accepts(intRef, typeof(int)));
			// Both sides must be by-ref, and even then the element types must be the same, so ref
			// int does not go to ref long.
			Assert.False(accepts(typeof(int), intRef));
			Assert.False(accepts(typeof(long).MakeByRefType(), intRef));
			Assert.True(SN.isAssignableFrom(intRef, StorageAttr.Numeric, true, false, out rank));
			Assert.False(SN.isAssignableFrom(typeof(int), StorageAttr.Numeric, true, false, out rank));
		}

		[Fact]
		public void a_vector_fits_jagged_arrays_of_its_rank_and_lists()
		{
			Assert.True(SN.isAssignableFrom(typeof(int[][]), 2, StorageAttr.Numeric, false, out rank));
			// The rank counts jagged levels: int[][] has two, while int[,] is a single
			// two-dimensional array and fits no vector.
			Assert.False(SN.isAssignableFrom(typeof(int[,]), 2, StorageAttr.Numeric, false, out rank));
			Assert.False(SN.isAssignableFrom(typeof(int[]), 2, StorageAttr.Numeric, false, out rank));
			Assert.False(SN.isAssignableFrom(typeof(int[][]), 1, StorageAttr.Numeric, false, out rank));
			Assert.True(SN.isAssignableFrom(typeof(string[]), 1, typeof(string), false, out rank));
			// String cells fit string[] but not object[]: array covariance is not applied here.
			Assert.False(SN.isAssignableFrom(typeof(object[]), 1, typeof(string), false, out rank));
			Assert.True(SN.isAssignableFrom(typeof(ArrayList), 1, StorageAttr.Numeric, false, out rank));
			Assert.False(SN.isAssignableFrom(typeof(ArrayList), 2, StorageAttr.Numeric, false, out rank));
		}

		[Fact]
		public void storage_chars_and_pictures()
		{
			// One character per type, in order: U for char and string, N for byte and int, O for
			// byte[], D for DateTime, T for TimeSpan, B for bool and E for Uri.
			Assert.Equal("UUNNODTBE", new string(Array.ConvertAll(
				new[] { typeof(char), typeof(string), typeof(byte), typeof(int), typeof(byte[]), typeof(DateTime), typeof(TimeSpan), typeof(bool), typeof(Uri) },
				SN.getMagicStorage)));
			Assert.Equal("U1", SN.getPicture(typeof(char)));
			Assert.Equal("3", SN.getPicture(typeof(byte)));
			Assert.Equal("N3", SN.getPicture(typeof(sbyte)));
			Assert.Equal("N10", SN.getPicture(typeof(int)));
			// String gets no picture at all, whereas char gets U1.
			Assert.Null(SN.getPicture(typeof(string)));
		}
	}
}
