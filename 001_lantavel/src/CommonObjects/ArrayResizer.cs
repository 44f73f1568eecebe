/*
 * Stretches an array to a greater length by repeating elements, finding each output slot's source
 * index by scaling the slot index down and truncating it.
 */
namespace CommonObjects
{
    public class ArrayResizer<T>
    {
        /// <summary>
        /// Resize array
        /// </summary>
        /// <param name="InpArray">inp array</param>
        /// <param name="Size">
        /// New size; if it is not greater than the input array size, a copy of the input array is returned
        /// </param>
        /// <returns> array</returns>
        public T[] Resize(T[] InpArray, int Size)
        {
            if (Size > InpArray.Length)
            {

                T[] result = new T[Size];
                double compressionRatio = (double)InpArray.Length / Size;

                for (int i = 0; i < Size; i++)
                {
                    // For input length 3 and Size 6 the ratio is 0.5, so slots 0 to 5 read indices
                    // 0, 0, 1, 1, 2, 2; because i stays below Size, i times the ratio stays below
                    // the input length.
                    int source = (int)(i * compressionRatio);
                    result[i] = InpArray[source];
                }
                return result;
            }
            else
                return (T[])InpArray.Clone();

        }
    }
}
