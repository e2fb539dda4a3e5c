/*
 * A list of TypedValue entries with Add overloads that take a raw type code, a LispDataType or a
 * DxfCode, plus implicit conversions to and from SelectionFilter, ResultBuffer and TypedValue[].
 * One list can therefore be built and passed straight to selection or result-buffer calls. Every
 * conversion turns null into null instead of throwing.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace ZALBENEX.AutodeskUtility
{
	public class TypedValueList : List<TypedValue>
	{
		public TypedValueList( params TypedValue[] args )
		{
			AddRange( args );
		}

		public void Add( Int32 typecode, object value )
		{
			Add( new TypedValue( typecode, value ) );
		}

		/// <summary>
		/// The enum is cast to its integer code, so the result is the same as the Int32 overload
		/// with that number.
		/// </summary>
		public void Add( LispDataType type, object value )
		{
			Add( new TypedValue( (Int32) type, value ) );
		}

		public void Add( DxfCode code, object value )
		{
			Add( new TypedValue( (Int32) code, value ) );
		}

		public static implicit operator SelectionFilter( TypedValueList src )
		{
			if ( src == null )
			{
				return null;
			}

			return new SelectionFilter( src );
		}

		public static implicit operator ResultBuffer( TypedValueList src )
		{
			if ( src == null )
			{
				return null;
			}

			return new ResultBuffer( src );
		}

		public static implicit operator TypedValue[]( TypedValueList src )
		{
			if ( src == null )
			{
				return null;
			}

			return src.ToArray();
		}

		public static implicit operator TypedValueList( TypedValue[] src )
		{
			if ( src == null )
			{
				return null;
			}

			return new TypedValueList( src );
		}

		/// <summary>
		/// The list is rebuilt from GetFilter, so it holds the filter's entries in their original
		/// order.
		/// </summary>
		public static implicit operator TypedValueList( SelectionFilter src )
		{
			if ( src == null )
				return null;

			return new TypedValueList( src.GetFilter() );
		}

		public static implicit operator TypedValueList( ResultBuffer src )
		{
			if ( src == null )
				return null;

			return new TypedValueList( src.AsArray() );
		}
	}
}
