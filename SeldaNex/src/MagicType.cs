using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;


namespace SeldaNex
{
    /// <summary>
    /// It represents the Magic Type class colection.
    /// </summary>
    /// <remarks>The child classes are:
    /// <list type="bullet">
    /// <item><description><see cref="VectorType"/></description></item>
    /// <item><description><see cref="DotNetType"/></description></item>
    /// <item><description><see cref="SimpleMagicType"/></description></item>
    /// </list>
    /// </remarks>
    internal abstract class MagicType
    {

        protected static readonly Type[][] convertTypesTable;

        static MagicType()
        {
            // The table is indexed by the StorageAttr value, so it needs one slot per enum name;
            // kinds with no entry, such as BlobVector, stay null and callers must check for that.
            int num = Enum.GetNames(typeof(StorageAttr)).Length;
            convertTypesTable = new Type[num][];
            // Order here does not matter for lookups, but getMagicStorage scans the slots in enum
            // order, so a type listed under several kinds takes the first one it finds.
            convertTypesTable[(int)StorageAttr.Numeric] = new Type[]{
				typeof(sbyte), typeof(byte), 
				typeof(short), typeof(ushort), 
				typeof(int), typeof(uint),
				typeof(long), typeof(ulong), typeof(IntPtr), typeof(UIntPtr), 
				typeof(char), typeof(decimal), typeof(Single), typeof(Double)
			};

            convertTypesTable[(int)StorageAttr.Alpha] = new Type[] { typeof(char), typeof(char[]), typeof(string), typeof(StringBuilder) };
            // Unicode shares the same array instance as Alpha, so changing one list changes the
            // other.
            convertTypesTable[(int)StorageAttr.Unicode] = convertTypesTable[(int)StorageAttr.Alpha];

            convertTypesTable[(int)StorageAttr.Date] = new Type[] { typeof(DateTime) };
            convertTypesTable[(int)StorageAttr.Time] = new Type[] { typeof(DateTime), typeof(TimeSpan) };
            convertTypesTable[(int)StorageAttr.Boolean] = new Type[] { typeof(Boolean) };

            convertTypesTable[(int)StorageAttr.Blob] = new Type[] {
				typeof(byte), typeof(byte[]),
				typeof(Char), typeof(Char[]),
				typeof(string), typeof(StringBuilder)
			};

            // BlobDotNet also shares the Alpha array; getMagicStorage returns BlobDotNet's char
            // for any type it cannot match, so a match here gives the same char as no match.
            convertTypesTable[(int)StorageAttr.BlobDotNet] = convertTypesTable[(int)StorageAttr.Alpha];

            // This runs inside the static constructor, after the static field initializers, so
            // both source arrays are already filled. The index each type gets is its widening
            // rank, used by isAutomaticCastOf.
            for (int i = 0; i < convertableToNumeric.Length; i++)
                numericConvert.Add(convertableToNumeric[i], i);

            for (int i = 0; i < convertableToChar.Length; i++)
                charConvert.Add(convertableToChar[i], i);
        }

        private static char STORAGE_ATTR_NUMERIC = 'N';
        private static char STORAGE_ATTR_BOOLEAN = 'B';
        private static char STORAGE_ATTR_DATE = 'D';
        private static char STORAGE_ATTR_TIME = 'T';
        private static char STORAGE_ATTR_UNICODE = 'U';
        private static char STORAGE_ATTR_BLOB_DOTNET = 'E';
        private static char STORAGE_ATTR_BLOB = 'O';

        /// <summary>
        /// Ordered from narrowest to widest. A conversion counts as implicit only when the target
        /// sits later in this list than the source.
        /// </summary>
        private static Type[] convertableToNumeric = new Type[]{
				typeof(byte), typeof(sbyte), 
				typeof(ushort), typeof(short), 
				typeof(uint), typeof(int), 
				typeof(ulong), typeof(long), 
				typeof(float), typeof(double), typeof(decimal)
			};
        /// <summary>
        /// Index order gives the rank used when converting to char, so a char source ranks 0 and
        /// decimal ranks 80.
        /// </summary>
        private static Type[] convertableToChar = new Type[]{
				typeof(Char), 
				typeof(ushort), 
				typeof(uint), typeof(int), 
				typeof(ulong), typeof(long), 
				typeof(float), typeof(double), typeof(decimal)
			};

        private static Dictionary<Type, int> numericConvert = new Dictionary<Type, int>();
        private static Dictionary<Type, int> charConvert = new Dictionary<Type, int>();

        internal StorageAttr StorageAttr;
        internal bool byRef;

        internal MagicType(StorageAttr attr, bool byRef)
        {
            this.byRef = byRef;
            this.StorageAttr = attr;
        }

        internal abstract bool isAssignableFrom(MagicType mt, bool isExplicit, out int matchRank);

        /// <summary>
        /// Checks if the VectorTye can be assigned to the given type.
        /// </summary>
        protected static bool isVectorAssignable(VectorType vt, Type type)
        {
            // Receives the rank from the element check, which this method does not pass on.
            int r;
            MagicType cellType = vt.cellType;
            if (type.IsArray)
            {
                int rank = vt.rank;

                // Each loop pass strips one single-dimension array level. A rank-2 vector
                // therefore matches T[][] but never T[,].
                DotNetType currentDnType = new DotNetType(type, false);
                do
                {
                    if (currentDnType.type.IsArray && currentDnType.type.GetArrayRank() == 1)
                        currentDnType = new DotNetType(currentDnType.type.GetElementType(), false);
                    else
                        return false;

                    rank--;
                } while (rank > 0);

                // A .NET cell type must match the element type exactly, while simple cell types go
                // through the normal convertibility check.
                if (cellType is DotNetType)
                    return currentDnType.type == ((DotNetType)cellType).type;
                else
                    return currentDnType.isAssignableFrom(cellType, false, out r);
            }
            else
            {
                // A non-array target is accepted only for one-dimensional vectors, and only when
                // it implements IList, whatever its element type.
                if (vt.rank == 1)
                    if (type.GetInterface("System.Collections.IList") != null)
                        return true;
            }
            return false;
        }
        /// <summary>
        /// Whether the specific type is a primitive type or decimal.
        /// </summary>
        private static bool isPrimitiveOrDecimal(Type type)
        {
            return type.IsPrimitive || type == typeof(decimal);
        }

        /// <summary>
        /// Whether the assigning type can be assigned to the assigned type without an explicit cast.
        /// </summary>
        /// <param name="toType"> assigned type </param>
        /// <param name="fromType"> assigning type</param>
        /// <param name="matchRank"> 0 for same type or derived 
        ///                          100 for implicit cast else -1</param>
        internal static bool isAutomaticCastOf(Type toType, Type fromType, out int matchRank)
        {
            matchRank = -1;
            // Covers identity, inheritance, interface implementation and boxing. Rank 0 means
            // exact, 100 means a reference or boxing match.
            bool b = toType.IsAssignableFrom(fromType);
            if (b)
            {
                if (toType == fromType)
                    matchRank = 0;
                else
                    matchRank = 100;
                return b;
            }

            if (isPrimitiveOrDecimal(toType) && isPrimitiveOrDecimal(fromType))
            {
                int to, from = 0;
                if (numericConvert.TryGetValue(fromType, out from) &&
                    numericConvert.TryGetValue(toType, out to))
                {
                    // Widening only: int (index 5) to long (index 7) is allowed with rank 20,
                    // while long to int fails but still leaves rank -20.
                    b = from < to;
                    matchRank = (to - from) * 10;
                }
                else
                    if (toType == typeof(char) && charConvert.TryGetValue(fromType, out from))
                    {
                        b = true;
                        matchRank = from * 10;
                    }
            }

            return b;
        }

        /// <summary>
        /// Checks whether we have casting operator
        /// </summary>
        private static bool checkOperatorCast(Type toType, Type fromType, bool isExplicit, ref int matchRank)
        {
            bool b = false;
            string s = isExplicit ? "op_Explicit" : "op_Implicit";
            // The first scan looks at operators declared on the source type and takes the first
            // whose return type converts automatically to the target, adding 1000 to its rank.
            MemberInfo[] mia = fromType.GetMember(s, SeldaNex.getBindingFlags(true));
            foreach (MemberInfo mi in mia)
            {
                MethodInfo mti = mi as MethodInfo;
                if (mti != null && mti.ReturnType != fromType)
                {
                    b = isAutomaticCastOf(toType, mti.ReturnType, out matchRank);
                    if (b)
                    {
                        matchRank += 1000;
                        return b;
                    }
                }
            }

            // The second scan looks at operators declared on the target type and takes the first
            // whose single parameter accepts the source, with that parameter's rank and without
            // the 1000 offset.
            mia = toType.GetMember(s, SeldaNex.getBindingFlags(true));
            foreach (MemberInfo mi in mia)
            {
                MethodInfo mti = mi as MethodInfo;
                if (mti != null && mti.ReturnType == toType)
                {
                    ParameterInfo[] pia = mti.GetParameters();
                    if (pia.Length == 1 && isAutomaticCastOf(pia[0].ParameterType, fromType, out matchRank))
                        return true;
                }
            }
            return b;
        }

        private static bool isNumericOrChar(Type type)
        {
            return type == typeof(char) || numericConvert.ContainsKey(type);
        }

        /// <param name="matchRank">0 for same type or derived 
        ///                          100 for implicit cast
        ///                          1000 for user operator</param>
        internal static bool isCastOf(Type toType, Type fromType, bool isExplicit, out int matchRank)
        {
            // Implicit paths are tried first so an explicit request still gets the best rank when
            // no cast is needed.
            bool b = isAutomaticCastOf(toType, fromType, out matchRank);
            if (!b)
                b = checkOperatorCast(toType, fromType, false, ref matchRank);

            if (b || !isExplicit)
                return b;

            // Explicit downcasts from a base type or interface are accepted, and matchRank keeps
            // whatever the failed checks left in it.
            if (fromType.IsAssignableFrom(toType))
                return true;

            if (isNumericOrChar(toType) && isNumericOrChar(fromType))
                return true;

            if (checkEnumsCast(toType, fromType))
                return true;

            b = checkOperatorCast(toType, fromType, true, ref matchRank);
            return b;
        }

        /// <summary>
        /// Enums are compared through their underlying integer types. The recursive call with
        /// isExplicit true lets enum to int and int to enum pass.
        /// </summary>
        private static bool checkEnumsCast(Type toType, Type fromType)
        {
            if (!toType.IsEnum && !fromType.IsEnum)
                return false;

            if (toType.IsEnum)
                toType = Enum.GetUnderlyingType(toType);
            if (fromType.IsEnum)
                fromType = Enum.GetUnderlyingType(fromType);

            int matchRank;
            return isCastOf(toType, fromType, true, out matchRank);
        }

        /// <summary>
        /// Returns the Magic equivalent storage char representation of a given type.
        /// </summary>
        /// <param name="type"> The .NET type</param>
        /// <returns> The Magic equivalent storage char representation of a type</returns>
        internal static char getMagicStorage(Type type)
        {
            StorageAttr sa = StorageAttr.BlobDotNet;
            // The loop stops at the first slot that lists the type; a type found nowhere keeps
            // BlobDotNet.
            for (int i = 0; i < convertTypesTable.Length && sa == StorageAttr.BlobDotNet; i++)
            {
                Type[] tia = convertTypesTable[i];
                if (tia != null)
                    foreach (Type ti in tia)
                        if (ti == type)
                        {
                            sa = (StorageAttr)i;
                            break;
                        }
            }
            return StorageTypeToChar(sa);
        }

        /// <summary>
        /// Returns the string for displaying type in magic xpa.
        /// </summary>
        /// <param name="type"> The .NET type</param>
        /// <returns> The picture of the type, or null when it has none</returns>
        internal static string getPicture(Type type)
        {
            // A leading N appears to mark signed kinds, and the digit count gives the widest
            // value. Types not listed here, such as string, return null.
            if (type == typeof(sbyte))
                return "N3";
            else if (type == typeof(byte))
                return "3";
            else if (type == typeof(Int16))
                return "N5";
            else if (type == typeof(UInt16))
                return "5";
            else if (type == typeof(Int32) || type == typeof(IntPtr))
                return "N10";
            else if (type == typeof(UInt32) || type == typeof(UIntPtr))
                return "10";
            else if (type == typeof(Int64))
                return "N18";
            else if (type == typeof(UInt64))
                return "18";
            else if (type == typeof(decimal))
                return "N18";
            else if (type == typeof(float))
                return "9.8";
            else if (type == typeof(double))
                return "9.8";
            else if (type == typeof(char))
                return "U1";
            return null;
        }


        /// <summary>
        /// Returns the Magic equivalent storage char representation of a give magic storage type.
        /// </summary>
        /// <param name="s"> The magic storage type</param>
        /// <returns> The Magic equivalent string representation of a magic storage type</returns>
        private static char StorageTypeToChar(StorageAttr s)
        {
            switch (s)
            {
                case StorageAttr.Unicode:
                case StorageAttr.Alpha:
                    return STORAGE_ATTR_UNICODE;
                case StorageAttr.Numeric:
                    return STORAGE_ATTR_NUMERIC;
                case StorageAttr.Boolean:
                    return STORAGE_ATTR_BOOLEAN;
                case StorageAttr.Date:
                    return STORAGE_ATTR_DATE;
                case StorageAttr.Time:
                    return STORAGE_ATTR_TIME;
                case StorageAttr.Blob:
                    return STORAGE_ATTR_BLOB;
                default:
                    return STORAGE_ATTR_BLOB_DOTNET;
            }
        }
    }

    /// <summary>
    /// Represents a magic type that is a vector, rank tells the vector's dimension.
    /// </summary>
    internal class VectorType : MagicType
    {
        internal MagicType cellType;
        internal int rank;

        internal VectorType(int rank, MagicType cellType, bool byRef)
            : base(StorageAttr.BlobVector, byRef)
        {
            this.rank = rank;
            this.cellType = cellType;
        }

        internal override bool isAssignableFrom(MagicType mt, bool isExplicit, out int matchRank)
        {
            matchRank = 0;
            if (mt is SimpleMagicType)
                return false;

            if (mt is VectorType)
                return false;

            return isVectorAssignable(this, ((DotNetType)(mt)).type);
        }
    }

    /// <summary>
    /// Represents a magic type that is a image of .NET type.
    /// </summary>
    internal class DotNetType : MagicType
    {
        internal Type type;
        internal DotNetType(Type type, bool byRef)
            : base(StorageAttr.BlobDotNet, byRef)
        {
            this.type = type;
        }

        internal override bool isAssignableFrom(MagicType mt, bool isExplicit, out int matchRank)
        {
            matchRank = 0;
            // The call is delegated in reverse, so the simple type's convertibility rules decide
            // the match.
            if (mt is SimpleMagicType)
                return mt.isAssignableFrom(this, isExplicit, out matchRank);

            if (mt is VectorType)
                return isVectorAssignable((VectorType)mt, type);

            // Both sides must agree on by-reference use. Mixing a by-ref type with a by-value type
            // never matches.
            if (mt.byRef == byRef)
            {
                Type fromType = type, toType = ((DotNetType)(mt)).type;
                if (byRef)
                {
                    // Once both types are made by-ref, only identity or inheritance between those
                    // by-ref types can succeed.
                    fromType = fromType.MakeByRefType();
                    toType = toType.MakeByRefType();
                }
                return isCastOf(fromType, toType, isExplicit, out matchRank);
            }

            return false;
        }
    }

    /// <summary>
    /// Represents a magic simple type.
    /// </summary>
    internal class SimpleMagicType : MagicType
    {
        internal SimpleMagicType(StorageAttr attr, bool byRef)
            : base(attr, byRef)
        {
        }

        /// <summary>
        /// Checks if the current Magic type is assignable from the specific type.
        /// </summary>
        internal override bool isAssignableFrom(MagicType mt, bool isExplicit, out int matchRank)
        {
            matchRank = 0;
            if (mt is SimpleMagicType)
                return false;

            if (mt is VectorType)
                return false;

            return isConvertable((DotNetType)mt, isExplicit);
        }

        /// <summary>
        /// Checks if the current SimpleMagicType Magic type is assignable from the specific type.
        /// </summary>
        private bool isConvertable(DotNetType dn, bool isExplicit)
        {
            int matchRank;
            if (byRef == dn.byRef)
            {
                // Null for kinds with no table entry, such as BlobVector, so those never convert.
                Type[] tia = convertTypesTable[(int)StorageAttr];
                if (tia != null)
                    foreach (Type ti in tia)
                    {
                        if (dn.type == ti)
                            return true;

                        // The cast is checked with the table type as source and the .NET type as
                        // target.
                        if (isCastOf(dn.type, ti, isExplicit, out matchRank))
                            return true;
                    }
            }
            return false;
        }//end of isConvertable()

    }//end of class SimpleMagicType
}
