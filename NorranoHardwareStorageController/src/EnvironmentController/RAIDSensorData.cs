/*
 * Holds one sensor reading as a title, a sensor type and a numeric value, with copying and
 * equality.
 */
using System;
using System.Globalization;

namespace Norrano.Hardware.Storage.Controller.RAID.EnvironmentController
{
    public class RAIDSensorData : IEquatable<RAIDSensorData>
    {
        public RAIDSensorData()
        {
            Title = string.Empty;
            Type = RAIDSensorTypes.None;
            Value = 0;
        }

        public string Title { get; set; }

        public RAIDSensorTypes Type { get; set; }

        public Double Value { get; set; }

        /// <summary>
        /// Returns a new instance with the same title, type and value, typed as object.
        /// </summary>
        public object Clone()
        {
            return new RAIDSensorData()
            {
                Title = this.Title,
                Type = this.Type,
                Value = this.Value,
            };
        }

        /// <summary>
        /// Value uses exact double comparison, so readings differing by any fraction are unequal,
        /// and a NaN value makes Equals false even against its own clone. Title comparison is
        /// case-sensitive, unlike the firmware text in the summary class.
        /// </summary>
        public bool Equals(RAIDSensorData other)
        {
            bool bRet = false;

            // Type
            if (this.Type != other.Type)
            {
                return bRet;
            }

            // Value
            if (this.Value != other.Value)
            {
                return bRet;
            }

            // Title (String comparison)
            if (string.Compare(this.Title, other.Title, false, CultureInfo.InvariantCulture) != 0)
            {
                return bRet;
            }

            bRet = true;

            return bRet;
        }
    }
}
