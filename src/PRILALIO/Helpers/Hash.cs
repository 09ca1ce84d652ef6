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
            ulong power = 1;

            for (int index = 0; index < hashString.Length; ++index)
            {
                // The power is kept as a ulong and wraps modulo 2^64 together with the sum.
                toReturn = unchecked(toReturn + hashString[index] * power);
                power = unchecked(power * 31);
            }

            return toReturn;
        }
    }
}
