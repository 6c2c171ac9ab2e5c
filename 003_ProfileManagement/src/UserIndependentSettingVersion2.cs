/*
 * Holds a serializable set of settings: LED position, LED enable and default flags, LED colour,
 * two timestamps, a serial number, a version status, two feature bytes and a trial-day count. The
 * constructor sets fixed defaults. GetHashCode hashes the lowercased text of every field joined
 * without separators, and Clone copies each property into a new instance.
 */
using System;

using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ProfileManagement
{
    [Serializable]
    public class UserIndependentSettingVersion2
    {
        private Double m_nLEDPosX;
        private Double m_nLEDPosY;
        private Boolean m_bLEDEnabled;
        private Boolean m_bLEDDefault;
        private String m_strLEDColor;
        /// <summary>
        /// UpdateTime and OriginalData are only stored, hashed and cloned here; nothing in this
        /// class compares them.
        /// </summary>
        private DateTime m_dtUpdateTime;
        private String m_strSerialNumber;
        private DateTime m_OriginalData;
        private VersionStatusVersion2 m_CurVerStatus;
        /// <summary>
        /// The feature bytes are copied and hashed as plain numbers; nothing here reads individual
        /// bits.
        /// </summary>
        private Byte m_byteFeaturePurchased;
        private Byte m_byteFeatureTrial;
        private Int32 m_nTrialDays;

        public Double LEDPosX
        {
            get
            {
                return m_nLEDPosX;
            }
            set
            {
                m_nLEDPosX = value;
            }
        }

        public Double LEDPosY
        {
            get
            {
                return m_nLEDPosY;
            }
            set
            {
                m_nLEDPosY = value;
            }
        }

        public Boolean LEDEnabled
        {
            get
            {
                return m_bLEDEnabled;
            }
            set
            {
                m_bLEDEnabled = value;
            }
        }

        public Boolean LEDDefault
        {
            get
            {
                return m_bLEDDefault;
            }
            set
            {
                m_bLEDDefault = value;
            }
        }

        public String LEDColor
        {
            get
            {
                return m_strLEDColor;
            }
            set
            {
                m_strLEDColor = value;
            }
        }

        public DateTime UpdateTime
        {
            get
            {
                return m_dtUpdateTime;
            }
            set
            {
                m_dtUpdateTime = value;
            }
        }

        public String SerialNumber
        {
            get
            {
                return m_strSerialNumber;
            }
            set
            {
                m_strSerialNumber = value;
            }
        }

        public DateTime OriginalData
        {
            get
            {
                return m_OriginalData;
            }
            set
            {
                m_OriginalData = value;
            }
        }

        public VersionStatusVersion2 CurVerStatus
        {
            get
            {
                return m_CurVerStatus;
            }
            set
            {
                m_CurVerStatus = value;
            }
        }

        public Byte FeaturePurchased
        {
            get
            {
                return m_byteFeaturePurchased;
            }
            set
            {
                m_byteFeaturePurchased = value;
            }
        }

        public Byte FeatureTrial
        {
            get
            {
                return m_byteFeatureTrial;
            }
            set
            {
                m_byteFeatureTrial = value;
            }
        }

        public Int32 TrialDays
        {
            get
            {
                return m_nTrialDays;
            }
            set
            {
                m_nTrialDays = value;
            }
        }

        public UserIndependentSettingVersion2()
        {
            m_nLEDPosX = 0;
            m_nLEDPosY = 0;
            // The LED starts enabled and in its default state, at position zero with an empty
            // colour string.
            m_bLEDEnabled = true;
            m_bLEDDefault = true;
            m_strLEDColor = "";
            // Both timestamps start at a fixed date rather than the current time, so two fresh
            // instances carry identical values.
            m_dtUpdateTime = new DateTime (2009,1,1);
            m_strSerialNumber = "";
            m_OriginalData = new DateTime(2009, 1, 1);
            // A new instance starts in the BeginTrial status with both feature bytes at zero and
            // zero trial days.
            m_CurVerStatus = VersionStatusVersion2.BeginTrial;
            m_byteFeaturePurchased = 0;
            m_byteFeatureTrial = 0;
            m_nTrialDays = 0;
        }

        /// <summary>
        /// The double and DateTime parts use ToString under the current culture, so the same values
        /// can give different text, and therefore a different hash, under another culture.
        /// </summary>
        public override int GetHashCode()
        {
            String strHashString = "";

            // Values are joined with no separator, so LEDPosX 1 with LEDPosY 23 and LEDPosX 12
            // with LEDPosY 3 both add "123" and hash alike when all other fields match.
            strHashString += m_nLEDPosX.ToString().ToLower();
            strHashString += m_nLEDPosY.ToString().ToLower();
            strHashString += m_bLEDEnabled.ToString().ToLower();
            strHashString += m_bLEDDefault.ToString().ToLower();
            // A null colour or serial number adds nothing, so it contributes the same as an empty
            // one.
            if (m_strLEDColor != null)
            {
                strHashString += m_strLEDColor.ToLower();
            }
            strHashString += m_dtUpdateTime.ToString().ToLower();
            if (m_strSerialNumber != null)
            {
                strHashString += m_strSerialNumber.ToLower();
            }
            strHashString += m_OriginalData.ToString().ToLower();
            // The enum adds its member name, lowercased.
            strHashString += m_CurVerStatus.ToString().ToLower();
            strHashString += m_byteFeaturePurchased.ToString().ToLower();
            strHashString += m_byteFeatureTrial.ToString().ToLower();
            strHashString += m_nTrialDays.ToString().ToLower();

            return strHashString.GetHashCode();
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so copying the properties gives an
        /// independent copy; callers receive it as object and must cast.
        /// </summary>
        public object Clone()
        {
            UserIndependentSettingVersion2 objClone = new UserIndependentSettingVersion2();

            objClone.LEDPosX = this.LEDPosX;
            objClone.LEDPosY = this.LEDPosY;
            objClone.LEDEnabled = this.LEDEnabled;
            objClone.LEDDefault = this.LEDDefault;
            objClone.LEDColor = this.LEDColor;
            objClone.UpdateTime = this.UpdateTime;
            objClone.SerialNumber = this.SerialNumber;
            objClone.OriginalData = this.OriginalData;
            objClone.CurVerStatus = this.CurVerStatus;
            objClone.FeaturePurchased = this.FeaturePurchased;
            objClone.FeatureTrial = this.FeatureTrial;
            objClone.TrialDays = this.TrialDays;
            return objClone;
        }
    }
}
