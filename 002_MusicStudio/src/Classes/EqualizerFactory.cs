using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interop.Classes;


namespace MusicStudio.Classes
{
    /// <summary>
    /// Die factory stellt Methoden fuer die verschiedenen Typen der Equalizer (AudioTools und Default) zur Verfuegung.
    /// </summary>
    public class EqualizerFactory
    {
        
        #region Presets
        // Enum for Presets
        public enum Preset {preset_linear = 0, preset_increasebass,preset_decreasebass, preset_increaseheights, 
            preset_decreaseheights, preset_loudness, preset_acoustic, preset_dance, preset_electronic, 
            preset_singing, preset_hall, preset_hiphop, preset_jazz, preset_classic, preset_latin, 
            preset_pop, preset_rnb, preset_rock, preset_voice };


        /// <summary>
        /// preset_none gibts nicht mehr!
        /// Implizit benutzt wird aber noch preset_linear als Name
        /// 
        /// Setzt Filter fuer den AudioTools Equalizer neu. Entweder wird der Default-Wert von 0 DB fuer alle Frequenzen gesetzt,
        /// Oder es werden vordefinierte Werte (Preset) verwendet.
        /// Hinweis: Der Name der Vorgabe wird auch im Lang abgelegt. Wird unterlassen, hier die Bezeichnungen anzulegen.
        /// </summary>
        /// <param name="preset">typ des Presets</param>
        /// <returns>true bedeutet keine Fehler</returns>
        public bool SetEqualizerFilter(EqualizerFactory.Preset preset)
        {
            // The preset's enum number is passed straight to the native equalizer, so the enum
            // order must match the native preset order.
            return MusicStudio.Interop.Classes.Equalizer.SetEqualizerFilter((int)preset);
            
        }

        private int m_PresetAudioToolsCount;

        /// <summary>
        /// Liefert die Anzahl moeglicher Preset Typen.
        /// Hinweis: Der Name der Vorgabe wird auch im Lang durchsucht. 
        /// Wird unterlassen, hier ein zweites Mal hier anzulegen.
        /// 
        /// Es muss einmalig Init ausgefuehrt werden!
        /// </summary>
        private List<String> m_Presets = new List<string>();

        /// <summary>
        /// Must run once before Presets or PresetAudioToolsCount is used; calling it again rebuilds
        /// the list.
        /// </summary>
        public void Init()
        {
            String[] aPresetNames = Enum.GetNames(typeof(Preset));
            m_Presets = aPresetNames.ToList();
            // The count is taken before the trailing empty entry, so it covers only the enum
            // presets.
            m_PresetAudioToolsCount = m_Presets.Count;
            // An extra empty entry follows the enum names, so Presets has one more item than
            // PresetAudioToolsCount.
            m_Presets.Add("");
        }

        
        public List<string> Presets
        {
            get { return m_Presets; }
        }

        public int PresetAudioToolsCount
        {
            get { return m_PresetAudioToolsCount; }
        }


        public void ReleaseEqualizer()
        {
            MusicStudio.Interop.Classes.Equalizer.Release();
        }
        #endregion

        #region getDB

        /// <summary>
        /// Liefert die Anzahl der im Projekt enthaltenen Filters.
        /// </summary>
        /// <returns>Anzahl der im Projekt enthaltenen Filters.</returns>
        public int GetFilterCount()
        {
            return MusicStudio.Interop.Classes.Equalizer.GetFilterCount();
        }

        /// <summary>
        /// Ermittelt den DB-Wert des Filters mit dem uebergebenen Index
        /// Hinweis: Es muss zusichergestellt sein, dass der Index nicht ausserhalb des 
        /// Wertebereiches des Filter vector liegt.
        /// </summary>
        /// <param name="index">Index des Filters</param>
        /// <returns>DB-Wert</returns>
        public double GetDB(int index)
        {
            return MusicStudio.Interop.Classes.Equalizer.GetDB(index);
        }

        #endregion


        /// <summary>
        /// Requires at least ten values; the ten band values are passed to the native library one
        /// by one.
        /// </summary>
        public int FitInPresetsFilter (double[] fDB)
        {
            return MusicStudio.Interop.Classes.Equalizer.FitInPresetsFilter(fDB[0], fDB[1], fDB[2], fDB[3], fDB[4], fDB[5], fDB[6], fDB[7], fDB[8], fDB[9]);
        }
    }
}
