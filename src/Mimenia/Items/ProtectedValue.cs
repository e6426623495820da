/*
 * Stores an int as two serialized fields, Value and cnt1, whose sum is the count. Each write draws
 * a new cnt1 offset from a fixed table and stores the rest in Value. Implicit conversions let the
 * struct stand in for an int.
 */
using System;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    [Serializable]
    public struct ProtectedValue
    {
        static int _randomNum = 0;

        static readonly sbyte[] _randomValues = new sbyte[]
        {
            1, -51, 110, 51, 2, 92, 123, 23, 94, 97, 13, -55, -98, 53, 11, -80, -1, 1, 56, 14, -87, 23
        };

        /// <summary>
        /// Cycles through the table with one static index shared by every instance; the first draw
        /// reads index 1.
        /// </summary>
        static sbyte random
        {
            get { return _randomValues[_randomNum = (_randomNum + 1) % _randomValues.Length]; }
        }

        [SerializeField]
        int Value;
        [SerializeField]
        sbyte cnt1;
        public ProtectedValue(int cnt)
        {
            Value = 0;
            cnt1 = 0;
            count = cnt;
        }

        public int count
        {
            get
            {
                return Value + cnt1;
            }
            // Example: setting 100 with an offset of 13 stores Value 87 and cnt1 13, and the
            // getter returns 87 + 13 = 100.
            set
            {
                cnt1 = random;
                Value = value - cnt1;
            }
        }

        public void Add(int cnt)
        {
            count += cnt;
        }

        public void Dec(int cnt)
        {
            count -= cnt;
        }

        public static ProtectedValue operator++(ProtectedValue _value)
        {
            _value.count++;
            return _value;
        }

        public static ProtectedValue operator--(ProtectedValue _value)
        {
            _value.count--;
            return _value;
        }

        public static implicit operator int(ProtectedValue _value)
        {
            return _value.count;
        }

        public static implicit operator ProtectedValue(int _value)
        {
            return new ProtectedValue(_value);
        }

        public override string ToString()
        {
            return count.ToString();
        }
    }
}
