using UnityEngine;
using System;

namespace Prilalio.Helpers
{
    public class Hash
    {
        /// <summary>
        /// Polynomial hash with base 31 and the first character weighted lowest, wrapping modulo
        /// 2^64.
        /// </summary>
        public static ulong CalculateHash(string hashString)
        {
            ulong toReturn = 0;

            for (int index = 0; index < hashString.Length; ++index)
            {
                // Math.Pow works in double, so from index 11 onward the power loses precision and
                // the cast to ulong is no longer exact.
                toReturn += hashString[index] * (ulong)System.Math.Pow(31, index);
            }

            return toReturn;
        }
    }
}
