/*
 * Produces random integers from a cryptographic generator by turning four random bytes into an
 * Int32. Values are reduced into a range with a modulo and then made positive.
 */
using PelteRia.Services.Interfaces;
using System;
using System.Security.Cryptography;

namespace PelteRia.Services.Implementaions
{
    public class RandomNumberProvider : IRandomNumberProvider
    {
        readonly RandomNumberGenerator _rand = RandomNumberGenerator.Create();
        private int Next()
        {
            var buf = new byte[4];
            _rand.GetBytes(buf);
            var intValue = BitConverter.ToInt32(buf, 0);
            if (intValue < 0)
            {
                intValue = -intValue;
            }

            return intValue;
        }

        /// <summary>
        /// The modulo by max + 1 gives values from -max to max, and negating the negative ones
        /// gives 0 to max.
        /// </summary>
        private int Next(int max)
        {
            var buf = new byte[4];
            _rand.GetBytes(buf);
            var intValue = BitConverter.ToInt32(buf, 0);

            intValue %= max + 1;
            if (intValue < 0)
            {
                intValue = -intValue;
            }

            return intValue;
        }

        public int Next(int min, int max)
        {
            // Returns a value from min to max, both included. For example, with min 5 and max 10,
            // Next(5) yields 0 to 5, and adding 5 gives 5 to 10.
            return Next(max - min) + min;
        }
    }
}
