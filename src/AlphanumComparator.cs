/*
 * Orders strings in natural order. Each string is cut into alternating runs of digits and
 * non-digits, and runs at the same position are compared pair by pair. A pair is compared by value
 * when both runs parse as long, and by string comparison otherwise. The first unequal pair decides
 * the result. If every pair matches, the string with runs left over sorts after the other. A null
 * on either side compares as equal.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Компаратор
    /// </summary>
    public class AlphanumComparator : IComparer<String>
    {
        /// <summary>
        /// Тип фрагмента
        /// </summary>
        private enum ChunkType : int { Alphanumeric = 0, Numeric = 1 }
        
        /// <summary>
        /// Проверить наличие фрагмента
        /// </summary>
        /// <param name="ch">Символ</param>
        /// <param name="otherCh">Другой символ</param>
        /// <returns>Возвращает Да/Нет</returns>
        private bool InChunk( char ch, char otherCh )
        {
            // The run's kind is fixed by its first character, passed as otherCh. The character ch
            // stays in the run only if its digit-ness matches, so 'ab12' splits into 'ab' and
            // '12'.
            ChunkType type = ChunkType.Alphanumeric;

            if( char.IsDigit( otherCh ) )
            {
                type = ChunkType.Numeric;
            }

            if( (type == ChunkType.Alphanumeric && char.IsDigit( ch ))
                || (type == ChunkType.Numeric && !char.IsDigit( ch )) )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Сравнить элементы
        /// </summary>
        /// <param name="x">Элемент 1</param>
        /// <param name="y">Элемент 2</param>
        /// <returns>Возвращает целое</returns>
        public int Compare(String x, String y)
        {
            // Either argument being null gives 0, including null compared with a non-null string.
            if (x == null || y == null)
            {
                return 0;
            }
            
            int thisMarker = 0, thatMarker = 0;
            long thisNumericChunk = 0, thatNumericChunk = 0;
            
            // The loop runs while either string has characters left, and running out first on one
            // side decides the order, so 'a' sorts before 'a1'.
            while ((thisMarker < x.Length) || (thatMarker < y.Length))
            {
                if (thisMarker >= x.Length)
                {
                    return -1;
                }
                else if (thatMarker >= y.Length)
                {
                    return 1;
                }
                
                char thisCh = x[thisMarker];
                char thatCh = y[thatMarker];
                
                StringBuilder thisChunk = new StringBuilder();
                StringBuilder thatChunk = new StringBuilder();
                
                // Collects the longest run starting at thisMarker: the first character is always
                // taken, and later ones are taken while InChunk matches them to the run's first
                // character. The marker ends just past the run.
                while ((thisMarker < x.Length) && (thisChunk.Length == 0 || this.InChunk(thisCh, thisChunk[0])))
                {
                    thisChunk.Append(thisCh);
                    thisMarker++;
                    
                    if (thisMarker < x.Length)
                    {
                        thisCh = x[thisMarker];
                    }
                }
                
                while ((thatMarker < y.Length) && (thatChunk.Length == 0 || this.InChunk(thatCh, thatChunk[0])))
                {
                    thatChunk.Append(thatCh);
                    thatMarker++;
                    
                    if (thatMarker < y.Length)
                    {
                        thatCh = y[thatMarker];
                    }
                }

                int result = 0;

                // A numeric compare needs both runs to parse as long. For 'a10' against 'a9', the
                // runs 'a' and 'a' are equal, then 10 > 9 gives 1, where a plain string compare of
                // '10' and '9' would give -1. Letters, or digit runs too long for long, fall back
                // to the culture-sensitive string CompareTo.
                if (long.TryParse(thisChunk.ToString(), out thisNumericChunk) && long.TryParse(thatChunk.ToString(), out thatNumericChunk))
                {
                    // Оба фрагмента состоят исключительно из цифр
                    if (thisNumericChunk < thatNumericChunk)
                    {
                        result = -1;
                    }
                    
                    if (thisNumericChunk > thatNumericChunk)
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = thisChunk.ToString().CompareTo(thatChunk.ToString());
                }
                
                // Numerically equal runs such as '01' and '1' give 0, and comparison goes on with
                // the next pair.
                if (result != 0)
                {
                    return result;
                }
            }
            
            return 0;
        }
    }
}
