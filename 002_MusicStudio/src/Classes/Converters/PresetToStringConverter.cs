/*
 * Turns a list of internal preset identifiers into a parallel list of display names, entry for
 * entry and in the same order, so a list control can show readable names while the source keeps
 * the identifiers. Each identifier is matched by exact, case-sensitive comparison, and a match
 * asks Lang._ for text under a key built from the preset name. Anything unrecognised becomes one
 * generic custom-settings label. The conversion runs one way only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Converters
{
    /// <summary>
    /// Converts EQ preset name to its readable string representation.
    /// </summary>
    public class PresetToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a EQ preset to readable text
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a List<string>: an array or other collection type throws
            // InvalidCastException, and null passes the cast but then fails in the foreach with
            // NullReferenceException.
            System.Collections.Generic.List<string> presets = (System.Collections.Generic.List<string>)value;

            // A new list is built rather than editing the input, so the bound source keeps its
            // identifiers and the result has one entry per input entry, duplicates included.
            List<string> newPresets = new List<string>();

            // Exactly one branch of the chain below reassigns this on every pass, so no label
            // carries over from the previous item.
            string newPreset = "";

            foreach (string preset in presets)
            {
                // The linear preset maps to a plain dash, so it is the only known entry that does
                // not go through Lang._.
                if (preset == "preset_linear")
                {
                    newPreset = "-";
                }
                else if (preset == "preset_increasebass")
                {
                    // Each Lang._ call passes a key and a default English text, and the string it
                    // returns is what gets added to the list.
                    newPreset = Lang._("MusicStudio.Converter.Preset.IncreaseBass", "Increase Bass");
                }

                else if (preset == "preset_decreasebass")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.DecreaseBass", "Decrease Bass");
                }

                else if (preset == "preset_increaseheights")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.IncreaseHeights", "Increase Heights");
                }

                else if (preset == "preset_decreaseheights")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.DecreaseHeights", "Decrease Heights");
                }

                else if (preset == "preset_loudness")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Loudness", "Loudness");
                }

                else if (preset == "preset_acoustic")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Acoustic", "Acoustic");
                }

                else if (preset == "preset_dance")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Dance", "Dance");
                }

                else if (preset == "preset_electronic")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Electronic", "Electronic");
                }

                else if (preset == "preset_singing")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Singing", "Singing");
                }

                else if (preset == "preset_hall")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Hall", "Hall");
                }

                else if (preset == "preset_hiphop")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Hiphop", "HipHop");
                }

                else if (preset == "preset_jazz")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Jazz", "Jazz");
                }

                else if (preset == "preset_classic")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Classic", "Classic");
                }

                else if (preset == "preset_latin")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Latin", "Latin");
                }

                else if (preset == "preset_pop")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Pop", "Pop");
                }

                else if (preset == "preset_rnb")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.RnB", "RnB");
                }

                else if (preset == "preset_rock")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Rock", "Rock");
                }
                
                else if (preset == "preset_voice")
                {
                    newPreset = Lang._("MusicStudio.Converter.Preset.Voice", "Voice");
                }

                else
                    newPreset = Lang._("MusicStudio.Converter.Preset.Custom", "Custom settings");

                // Any identifier missing from the chain above reaches the final else and is added
                // as the custom-settings label. This includes null, an empty string or a
                // differently cased name such as "Preset_Rock".
                newPresets.Add(newPreset);
            }

            // A fresh list is returned on every conversion, rather than a changed existing one.
            return newPresets;
        }

        /// <summary>
        /// Converts a EQ preset to readable text.
        /// This is not implemented.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Display names cannot be turned back into identifiers here, so a write-back throws.
            throw new NotImplementedException();
        }
    }
}
