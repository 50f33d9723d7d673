// Stand-in for the audio engine's player: keeps play state and position on a timer and reports
// them like the engine thread would; no sound is played.
using System;
using System.Threading;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Interfaces;
using Uri = Peru.Uri;

namespace MusicStudio.Interop
{
    /// <summary>
    /// A silent player of a file or an audio source.
    /// </summary>
    public class Player : IDisposable
    {
        public enum PlayerState
        {
            Stopped,
            Playing,
            Paused
        }

        /// <summary>
        /// Position report (seconds) from the player's thread.
        /// </summary>
        public delegate bool PositionHandler(double duration, double position, PlayerState state);

        #region Members
        private readonly object m_lock = new object();
        private readonly double m_duration;
        private readonly Timer m_timer;
        private double m_position;
        private DateTime m_lastTick;
        #endregion

        public Player(AudioSource source)
        {
            m_duration = source.Duration;
            m_timer = new Timer(OnTick, null, 100, 100);
            Volume = 1.0;
        }

        public Player(Uri uri)
            : this(new AudioSource(uri, 44100, 2, 2, false))
        {
        }

        public event PositionHandler Position;

        #region Properties
        public PlayerState State { get; private set; }

        /// <summary>
        /// Volume 0..1.
        /// </summary>
        public double Volume { get; set; }
        #endregion

        #region Methods
        public void Play()
        {
            lock (m_lock)
            {
                m_lastTick = DateTime.Now;
                State = PlayerState.Playing;
            }
        }

        /// <summary>
        /// Pauses a playing player, resumes a paused one.
        /// </summary>
        public void Pause()
        {
            lock (m_lock)
            {
                if (State == PlayerState.Playing)
                {
                    State = PlayerState.Paused;
                }
                else if (State == PlayerState.Paused)
                {
                    m_lastTick = DateTime.Now;
                    State = PlayerState.Playing;
                }
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                State = PlayerState.Stopped;
                m_position = 0;
            }
        }

        public void Seek(double seconds)
        {
            lock (m_lock)
            {
                m_position = Math.Max(0, Math.Min(seconds, m_duration));
            }
        }

        /// <summary>
        /// Commands change the sound only, which this player does not make.
        /// </summary>
        public void ProcessCommand(ITrackCommand command)
        {
        }

        /// <summary>
        /// Advances a playing position and reports it; at the end the player stops.
        /// </summary>
        private void OnTick(object state)
        {
            PlayerState current;
            double position;
            lock (m_lock)
            {
                if (State == PlayerState.Stopped)
                {
                    return;
                }
                if (State == PlayerState.Playing)
                {
                    DateTime now = DateTime.Now;
                    m_position += (now - m_lastTick).TotalSeconds;
                    m_lastTick = now;
                    if (m_position >= m_duration)
                    {
                        m_position = m_duration;
                        State = PlayerState.Stopped;
                    }
                }
                current = State;
                position = m_position;
            }
            PositionHandler handler = Position;
            if (handler != null)
            {
                handler(m_duration, position, current);
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
            State = PlayerState.Stopped;
        }
        #endregion
    }
}
