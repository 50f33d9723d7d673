/*
 * Lets the user edit a ten-band equalizer on a copy of a track while hearing it in the embedded
 * player. The constructor builds ten slider controls and the preset list. When the window loads,
 * the track's existing equalizer modifier, or a new flat one, becomes the edited modifier, and the
 * track is handed to the player as XML. Slider moves, preset picks and the first position report
 * after each play all go through updateEqualizerBasedOnSliders, which writes rounded values into
 * the modifier, into m_aDBValues and into the player. The m_IsAutoSet flag marks code-driven
 * slider and combo changes so their handlers do not feed back into each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Classes.Editor;
using MusicStudio.Interop.Classes;


namespace MusicStudio.Dialogs
{
    /// <summary>
    ///     Represents the Window that is used to edit the equalizer for a cut.
    /// </summary>
    public partial class EqualizerDialog : BaseDialog
    {
        #region Members

        /// <summary>
        /// While true, slider and preset changes come from code, so updateEqualizerBasedOnSliders
        /// and PresetComboBox_SelectionChanged do nothing; every place that sets it resets it to
        /// false afterwards.
        /// </summary>
        private bool m_IsAutoSet;
        private Track m_track;
        private TrackModifierEqualizer m_selectedEqualizer;
        /// <summary>
        /// Last playback position reported by the player; starts at 0.0, which is what a newly
        /// created equalizer gets as its timestamp in Loaded.
        /// </summary>
        private double m_currentTimestamp;
        /// <summary>
        /// When true, the next position report pushes all slider values to the player; set on
        /// construction and on every play click.
        /// </summary>
        private bool m_bFirstPlay;
        private EqualizerFactory m_Factory = new EqualizerFactory();
        /// <summary>
        /// One dB value per band, indexed like the slider columns; it mirrors the sliders and is
        /// what GetDBValues hands out.
        /// </summary>
        private double[] m_aDBValues = new double[10];

        #endregion Members

        /// <summary>
        ///     Default constructur of the <see cref="EqualizerDialog"/>.
        /// </summary>
        /// <param name="track">Track containing the equalizer modifier.</param>
        /// <param name="helpTopic">String containing the help topic label.</param>
        public EqualizerDialog(Track track, string helpTopic) 
            : base(helpTopic)
        {
            InitializeComponent();

            this.Owner = AppInfo.MainWindow;
            
            // The dialog edits a clone, so changes reach the caller only through SelectedEqualizer
            // and GetDBValues.
            this.m_track = (Track)track.Clone();
            // Guards grid and preset setup so that any slider events raised meanwhile do not try
            // to use m_selectedEqualizer, which is still null.
            m_IsAutoSet = true;

            m_currentTimestamp = 0.0;

            createEqualizerControlGrid();
            m_Factory.Init();
            PresetComboBox.DataContext = m_Factory;
            m_IsAutoSet = false;

            
            this.Player.AudioSource = null;

            this.Player.SetTitleAndAlbumVisibility(false);
            this.Player.SetTitleAndAlbum(null, null);

            this.Player.DoAllowTracklistNavigation = false;

            // Position reports drive both the first-play slider push and m_currentTimestamp.
            this.Player.PlayerPosition += new Player.PlayerPositionHandler(Player_PlayerPosition);
            this.Player.PlayButtonClick += new Player.PlayerButtonClickHandler(Player_PlayButtonClick); 
            
            m_bFirstPlay = true;

            this.Loaded += new RoutedEventHandler(EqualizerDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(EqualizerDialog_Unloaded);
        }

        #region Event methods

        void EqualizerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            int filterInfo = 0;

            // Only modifiers whose exact runtime type is TrackModifierEqualizer count, so
            // subclasses are skipped; if several match, the last one wins, both for the sliders
            // and for the preset index.
            foreach (ITrackModifier modifier in m_track.TrackModifier)
            {
                if ((modifier.GetType().Equals(typeof(TrackModifierEqualizer))))
                {
                    TrackModifierEqualizer equalizer = modifier as TrackModifierEqualizer;

                    if (equalizer != null)
                    {
                        filterInfo = updatePresetFilter(equalizer.DBValues);
                        m_selectedEqualizer = equalizer;                        
                    }
                }
            }

            // No equalizer on the track: a flat one, with all ten bands at 0.0 dB spanning the
            // whole track, is created and added to the cloned track.
            if (m_selectedEqualizer == null)
            {
                for (int i = 0; i < m_aDBValues.Length; i++)
                {
                    m_aDBValues[i] = 0.0;
                }

                m_selectedEqualizer = new TrackModifierEqualizer(m_aDBValues, -1);

                m_selectedEqualizer.Duration = m_track.Duration;
                m_selectedEqualizer.Timestamp = m_currentTimestamp;

                m_track.TrackModifier.Add(m_selectedEqualizer);                
            }

            // Set before the SelectionChanged handler is attached, so restoring the preset does
            // not overwrite the sliders just loaded; with no existing equalizer this selects index
            // 0.
            PresetComboBox.SelectedIndex = filterInfo;
            PresetComboBox.SelectionChanged += new SelectionChangedEventHandler(PresetComboBox_SelectionChanged);
            updateAudioSource();
        }

        /// <summary>
        /// Stops playback and detaches the audio source under the shared player lock, so the player
        /// no longer holds this dialog's track.
        /// </summary>
        void EqualizerDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            Player.Stop();
            Player.ReleasePlayer();

            lock (AppInfo.PlayerLock)
            {
                this.Player.AudioSource = null;
            }
        }
        
        /// <summary>
        /// On the first report after a play click, the slider values are sent to the player.
        /// </summary>
        private void Player_PlayerPosition(Player sender, double fCurrentPosition, double fDuration)
        {
            if (m_bFirstPlay)
            {
                updateEqualizerBasedOnSliders(false);
                m_bFirstPlay = false;
            }

            m_currentTimestamp = fCurrentPosition;
        }

        #endregion Private Methods

        /// <summary>
        ///     Updates the Audiosource of the player with included equalizers.
        /// </summary>
        private bool updateAudioSource()
        {
            // Makes sure the modifier carries the current slider values before the track is
            // serialized, so the player plays with them.
            updateEqualizerBasedOnSliders(false);

            List<Track> tracks = new List<Track>();
            tracks.Add(m_track);

            // The player takes a tracklist XML built from a one-track list holding the edited
            // copy.
            string sTracklist = TrackXmlWriter.createXmlFromTracklist(tracks);
            AudioSource source = new AudioSource(sTracklist, 44100, 2, 2);

            // The stop and the source swap happen together under AppInfo.PlayerLock, which the
            // Unloaded handler also takes.
            lock (AppInfo.PlayerLock)
            {
                Player.Stop();
                Player.AudioSource = source;
            }

            return true;
        }
        
        /// <summary>
        ///     Event handler when either buttons is pressed in the player in
        ///     this window.
        /// </summary>
        /// <param name="sender">Reference to the sender of the event.</param>
        /// <returns>True.</returns>
        bool Player_PlayButtonClick(Player sender)
        {
            // Re-arms the first-play push, so the next position report resends all band values.
            m_bFirstPlay = true;
            return true;
        }

        #region Equalizer visuals

        /// <summary>
        ///     Create or Delete Equalizers based on the given number of Equalizers
        ///     inside the EqualizerControlGrid.
        /// </summary>
        private void createEqualizerControlGrid()
        {
            // Child i of EqualizerControlGrid is the control for band i in column i; the other
            // methods rely on this order and on there being ten children.
            for (int i = 0; i < 10; i++)
            {
                // make new column
                EqualizerControlGrid.ColumnDefinitions.Add(new ColumnDefinition());

                // make new equalizerControls
                EqualizeControl control = new EqualizeControl(i);
                // Every slider shares one handler, which reads all ten sliders again rather than
                // only the one that moved.
                control.ValueSliderChanged += new EqualizeControl.EqualizeSliderChanged(control_ValueSliderChanged);

                // position equalizerControls
                Grid.SetColumn(control, i);

                // insert equalizerControls
                EqualizerControlGrid.Children.Add(control);
            }
        }
        
        #endregion Equalizer visuals

        #region Slider controls

        /// <summary>
        ///     Start Equalizer update if a slidervalue is changed.
        /// </summary>
        private void control_ValueSliderChanged()
        {
            // A user slider move also switches the preset combo to its custom entry.
            updateEqualizerBasedOnSliders(true);
        }

        /// <summary>
        ///     Update the equalizer based on the dbvalues in the sliders.
        /// </summary>
        /// <param name="resetPreset">True if the used must be set to a customized preset.</param>
        private void updateEqualizerBasedOnSliders(bool resetPreset)
        {
            // Code-driven changes are ignored, because their callers write m_aDBValues themselves.
            if (!m_IsAutoSet)
            {
                for (int i = 0; i < 10; i++)
                {
                    EqualizeControl currentControl = (EqualizeControl)EqualizerControlGrid.Children[i];
                    // Rounded to one decimal, so a slider at 3.14159 is stored and sent as 3.1.
                    double sliderValue = Math.Round(currentControl.Value, 1);
                    
                    m_selectedEqualizer.DBValues[i] = sliderValue;
                    m_aDBValues[i] = sliderValue;

                    // One command is sent per band, with the band index i and its rounded value;
                    // each command is disposed right after processing.
                    using (SetEqualizerValueCommand command = new SetEqualizerValueCommand("", 0, i, sliderValue))
                    {
                        Player.ProcessCommand(command);
                    }
                }

                if (resetPreset)
                {
                    m_IsAutoSet = true;
                    // Index PresetAudioToolsCount is the first entry after the built-in presets;
                    // the guard keeps PresetComboBox_SelectionChanged from reloading sliders for
                    // it.
                    PresetComboBox.SelectedIndex = m_Factory.PresetAudioToolsCount;
                    m_IsAutoSet = false;
                }
            }
        }

        #endregion Slider Controls

        #region PresetFilter

        /// <summary>
        ///     Update the preset filter to the set with the given dB values.
        /// </summary>
        /// <param name="dbValues">Array with the filter info of the sliders.</param>
        private int updatePresetFilter(double[] dbValues)
        {
            // Syncs the combo and sliders to dbValues and returns the chosen combo index; dbValues
            // must hold at least ten entries.
            m_IsAutoSet = true;
            int selectedIndex = 0;
            // A result of 0 or more is the matching preset index; a negative result selects the
            // last combo item instead.
            int filterInfo = m_Factory.FitInPresetsFilter(dbValues);

            if (filterInfo >= 0)
            {
                selectedIndex = PresetComboBox.SelectedIndex = filterInfo;
            }
            else
            {
                selectedIndex = PresetComboBox.SelectedIndex = PresetComboBox.Items.Count - 1;
            }

            for(int i = 0; i < 10; i++)
            {
                double value = dbValues[i];
                EqualizeControl control = EqualizerControlGrid.Children[i] as EqualizeControl;
                control.Value = value;

                m_aDBValues[i] = value;
            }
            
            m_IsAutoSet = false;

            

            return selectedIndex;
        }

        /// <summary>
        ///     Gets called if the Preset indexes changed.
        /// </summary>
        private void PresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user selections are handled; the flag stays set while sliders are rewritten so
            // their change events do not switch the combo to custom.
            if (!m_IsAutoSet)
            {
                m_IsAutoSet = true;
                int standardCount = m_Factory.PresetAudioToolsCount;
                int selectedIndex = PresetComboBox.SelectedIndex;

                // Indices below PresetAudioToolsCount are built-in presets, cast to the Preset
                // enum; for any later index the sliders stay as they are.
                if (selectedIndex < standardCount)
                {
                    m_Factory.SetEqualizerFilter((EqualizerFactory.Preset)selectedIndex);

                    // GetFilterCount must not exceed the ten slider children, or the cast below
                    // fails.
                    int count = m_Factory.GetFilterCount();
                    for (int i = 0; i < count; i++)
                    {
                        double filter = m_Factory.GetDB(i);

                        EqualizeControl control = (EqualizeControl)EqualizerControlGrid.Children[i];
                        control.Value = filter;

                        m_aDBValues[i] = filter;
                    }
                }
                m_IsAutoSet = false;

                // Called with false after the flag clears, so the preset's values reach the
                // modifier and the player without resetting the combo to custom.
                updateEqualizerBasedOnSliders(false);
            } 
        }

        #endregion PresetFilter

        #region Getters

        /// <summary>
        ///     Gets the Array with the DBValues in this dialog.
        /// </summary>
        public double[] GetDBValues()
        {
            // Returns the live array, not a copy; changes made by the caller alter the dialog's
            // state.
            return this.m_aDBValues;
        }

        /// <summary>
        ///     Gets the currently selected Preset filter.
        /// </summary>
        /// <returns>The currently selected preset filter.</returns>
        public int GetPresetFilterIndex()
        {
            return PresetComboBox.SelectedIndex;
        }

        /// <summary>
        ///     Gets the TrackModifierEqualizer that is changed in the dialog.
        /// </summary>
        public ITrackModifier SelectedEqualizer
        {
            // The modifier belongs to the cloned track, either found on it or created in Loaded;
            // it stays null until the window has loaded.
            get { return m_selectedEqualizer; }
        }

        #endregion Getters
        
        /// <summary>
        /// Help is routed through the wizard's navigation control, passing this dialog.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ((WizardNavigationControl)AppInfo.Wizard.NavigationControl).DoClickHelp(this);
        }
        
    }

}
