using System.Linq;

namespace EVDELIX.Advantage.DATools
{
    public static class Extensions
    {
        /**
         * Slices (copies) the section of an array from 'start' (inclusive) to 'end' (exclusive) into a new
         * array, and then returns it to the caller.
         * @param(source) The array to slice
         * @param(start) the starting (lowest) index in the array to used
         * @param(end) the ending index in the array, up to, but not including this index in the final data.
         @return(T[]) the array to return, sliced to the desired indexes
        */
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Handles negative ends.
            if (end < 0)
            {
                // A negative end counts back from the array length, so Slice(0, -1) on a 5-element
                // array copies indexes 0 to 3.
                end = source.Length + end;
            }
            // There is no range check here; an end before start makes a negative length and the
            // array allocation throws.
            int len = end - start;

            // Return new array.
            T[] res = new T[len];
            for (int i = 0; i < len; i++)
            {
                res[i] = source[i + start];
            }
            return res;
        }
    }

}
