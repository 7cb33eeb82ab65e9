/*
 * Records the rank of each nesting level of an array type and, when a value is given, the bounds
 * of the outer level's dimensions. It then steps a multi-dimensional index, last dimension
 * fastest, to produce VB-style index text, ReDim bounds and declaration suffixes. MoveNext has to
 * run before the first GetIndex, because the index starts just before the first element.
 */
using System;
using System.Text;
using System.Collections;

namespace EvnoVex
{
	/// <summary>
	/// Tracks the dimensions, bounds and current index of an array being serialized.
	/// </summary>
	public partial class ArrayDimensionHelper
	{
		/// <summary>
		/// Rank per nesting level, outermost first; a C# int[,][] gives [2, 1].
		/// </summary>
		private ArrayList _arraysDim;
		private ArrayDimensions[] _bounds;
		private int[] _index;

		public int DimensionCount {
			get 
			{
				return (int)_arraysDim[0];
			}
		}
		public ArrayDimensionHelper(Type arrayType,object val) 
		{
			_arraysDim = new ArrayList(5);
			Type arrType = arrayType;
			int dim = 0;
			while(arrType.IsArray) 
			{
				dim = arrType.GetArrayRank();
				_arraysDim.Add(dim);
				arrType = arrType.GetElementType();
			}
			dim = arrayType.GetArrayRank();
			if (val != null) 
			{
				Array arrVal = (Array)val;
				_bounds = new ArrayDimensions[dim];
				_index = new int[dim];
				// The last index starts at -1 so the first MoveNext lands on the first element.
				_index[dim-1] = -1;
				for (int i = 0;i < dim; i++) 
				{
					_bounds[i].lower = arrVal.GetLowerBound(i);
					_bounds[i].upper = arrVal.GetUpperBound(i);
				}
			}
		}
		/// <summary>
		/// Steps to the next element in the order that the array's enumerator yields them, the
		/// last dimension fastest.
		/// </summary>
		public bool MoveNext() 
		{
			if ((_index == null) || (_bounds == null)) 
			{
				return false;
			}
			// For a 2x3 zero-based array the index goes [0,-1] to (0,0), (0,1), (0,2); then the
			// last dimension resets and the first increments, giving (1,0).
			for (int i = _index.Length - 1;i >= 0; i--) 
			{
				if (_index[i] < _bounds[i].upper) 
				{
					_index[i]++;
					return true;
				}
				_index[i] = _bounds[i].lower;
			}
			// Every dimension wrapped around, so all elements have been visited.
			return false;
		}
		public string GetIndex() 
		{
			if ((_index == null) || (_bounds == null)) 
			{
				return "";
			}
			StringBuilder ret = new StringBuilder();
			for (int i = 0;i < _index.Length; i++) 
			{
				ret.Append(_index[i].ToString());
				if (i + 1 < _index.Length) 
				{
					ret.Append(", ");
				}
			}
			return ret.ToString();
		}
		public string GetDimensionsForRedimStatement() 
		{
			string ret = "";
			if (_bounds != null) 
			{
				for (int i = 0;i < _bounds.Length; i++) 
				{
					// VB ReDim takes upper bounds, so a 3x4 array gives "2, 3".
					ret += _bounds[i].upper;
					if (i < _bounds.Length - 1) 
					{
						ret += ", ";
					}
				}
			}
			else 
			{
				// Without a value only the rank can be shown, so rank 3 gives ",,".
				for (int i = 0;i < DimensionCount - 1; i++) 
				{
					ret += ",";
				}
			}
			return ret;
		}
		/// <summary>
		/// Each nesting level becomes parentheses with rank-1 commas, so [2, 1] gives "(,)()".
		/// </summary>
		public string GetDimensionsForDeclaration() 
		{
			string ret = "";
			for (int i = 0;i < _arraysDim.Count; i++) 
			{
				ret += '(';
				int dim = (int)_arraysDim[i];
				for (int j = 0;j < dim - 1; j++) 
				{
					ret += ',';
				}
				ret += ')';
			}
			return ret;
		}
	}
}
