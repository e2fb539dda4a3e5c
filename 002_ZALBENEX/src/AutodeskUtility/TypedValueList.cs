/*
 * Wraps a list of TypedValue pairs so selection filters and result buffers can be built with short
 * Add calls. Implicit conversions let the list be passed straight to APIs that take a
 * SelectionFilter, ResultBuffer or TypedValue array. They also let the list be built back from any
 * of these. Each conversion maps null to null rather than throwing.
 */
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;

namespace ZALBENEX.AutodeskUtility
{
    public class TypedValueList : List<TypedValue>
    {
        /// <summary>
        /// Copies the given values in order, so new TypedValueList(a, b) behaves like adding a then
        /// b.
        /// </summary>
        public TypedValueList(params TypedValue[] args) :
          base()
        {
            base.AddRange(args);
        }

        public void Add(int typecode, object value)
        {
            base.Add(new TypedValue(typecode, value));
        }

        /// <summary>
        /// The enum value is cast to its integer code, giving the same TypedValue as the int
        /// overload.
        /// </summary>
        public void Add(LispDataType type, object value)
        {
            base.Add(new TypedValue((int)type, value));
        }

        public void Add(DxfCode code, object value)
        {
            base.Add(new TypedValue((int)code, value));
        }
        /// <summary>
        /// Wraps the list's current contents in a new filter each time it is converted.
        /// </summary>
        public static implicit operator SelectionFilter(TypedValueList src)
        {
            if (src == null)
            {
                return null;
            }

            return new SelectionFilter(src);
        }
        public static implicit operator ResultBuffer(TypedValueList src)
        {
            if (src == null)
            {
                return null;
            }

            return new ResultBuffer(src);
        }
        public static implicit operator TypedValue[](TypedValueList src)
        {
            if (src == null)
            {
                return null;
            }

            return src.ToArray();
        }
        public static implicit operator TypedValueList(TypedValue[] src)
        {
            if (src == null)
            {
                return null;
            }

            return new TypedValueList(src);
        }
        /// <summary>
        /// Reads the filter's values back through GetFilter, so the round trip list to filter to
        /// list keeps the same entries.
        /// </summary>
        public static implicit operator TypedValueList(SelectionFilter src)
        {
            if (src == null)
            {
                return null;
            }

            return new TypedValueList(src.GetFilter());
        }
        public static implicit operator TypedValueList(ResultBuffer src)
        {
            if (src == null)
            {
                return null;
            }

            return new TypedValueList(src.AsArray());
        }
    }
}
