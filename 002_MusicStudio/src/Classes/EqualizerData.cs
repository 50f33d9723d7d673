/*
 * Holds a named, numbered set of per-frequency dB values exposed read-only. The array is kept by
 * reference as passed in, so later changes to it by the caller show through DBOfFrequencies.
 */
using System;

namespace MusicStudio.Classes
{
    public class EqualizerData
    {
        private double[] m_DBOfFrequencies;
        private string m_Name = string.Empty;
        private int m_ID = -1;


        public EqualizerData(String sName, int nID, double[] aDBOfFrequencies)
        {
            m_Name = sName;
            m_ID = nID;
            m_DBOfFrequencies = aDBOfFrequencies;
        }


        public String Name
        {
            get { return m_Name; }
        }

        public int ID
        {
            get { return m_ID; }
        }

        public double[] DBOfFrequencies
        {
            get { return m_DBOfFrequencies; }
        }
    }
}
