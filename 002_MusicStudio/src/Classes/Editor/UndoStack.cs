using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// Stellt die Undo-Funktion fuer TracksEditor4 zur verfuegung.
    ///
    /// @see TracksEditor4
    /// </summary>
    internal class UndoStack<T>
    {
        /// <summary>
        /// Index of the current state; states above it are redo entries.
        /// </summary>
        public int m_nPosition = 0;
       
        public List<T> m_stack = new List<T>();


		/// <summary>
		/// Konstruktor.
		/// </summary>
		public UndoStack()
		{
			
		}
		
		/// <summary>
		/// Legt einen neuen Zustand im Stack ab.
		/// </summary>
		/// <param name="obj">Ein neues Objekt fuer den Stack</param>
		public void PushState(T obj)
		{
            // Pushing after undo drops every state above the current position, so redo history is
            // lost.
            if (m_stack.Count > 0)
            {
                while (m_nPosition + 1 < m_stack.Count)
                {
                    m_stack.RemoveAt(m_stack.Count - 1);
                }
            }

            m_stack.Add(obj);
            m_nPosition = m_stack.Count - 1;
		}

        /// <summary>
        /// True: // User konnte eine Rueckaeitonsperation ausfuehren
        /// False // es gibt auf dem stack nichts mehr was rueckgaenig gemacht werden kann
        /// </summary>
        /// <returns>True: // User konnte eine Rueckaeitonsperation ausfuehren</returns>
        public bool CanDoUndo
        {
            get 
            {
                // Position 0 is the oldest state and cannot be undone past.
                return m_nPosition > 0 && m_stack.Count > 1;
            }
        }
        

        /// <summary>
        /// True: Redo ist moeglich
        /// False: Nichts zum wiederherstellen vorhanden
        /// </summary>
        /// <returns></returns>
        public bool CanDoRedo
        {
            get 
            { 
                return m_nPosition < (m_stack.Count - 1);
            }
        }


        /// <summary>
        /// Liefert den naechsten Zustand des Modells.
        /// </summary>
        /// <returns>Wiederhergestellter Zustand.</returns>
        public T Redo()
        {
            if (CanDoRedo)
            {
                m_nPosition++;
                return Current;
            }
            // When there is nothing to redo, default(T) is returned and the position is unchanged.
            return default(T);
        }



        /// <summary>
        /// Liefert den vorherigen Zustand des Modells.
        /// Hinweis: Jeder Aufruf dieser Funktion fuehrt maximal zu einer Rueckundo Operation.
        /// </summary>
        /// <returns>Zustand des Modells.</returns>
        public T Undo()
        {
            if (CanDoUndo)
            {
                m_nPosition--;
                return Current;
            }
            // When there is nothing to undo, default(T) is returned and the position is unchanged.
            return default(T);
        }


        /// <summary>
        /// Loescht die Historie des Stacks.
        /// </summary>
        public void Clear()
        {
            m_nPosition = 0;
            m_stack.Clear();
        }
        
        public bool IsEmpty
        {
            get
            {
                return (m_stack.Count == 0);
            }
        }

		/// <summary>
		/// Liefert den aktuellen Zustand des Modells.
		/// </summary>
		/// <returns>Aktueller Zustand des Modells.</returns>
        public T Current
		{
			get 
			{
                // Returns default(T) for an empty stack instead of throwing.
                if (m_stack.Count > 0 && m_nPosition >= 0 && m_nPosition < m_stack.Count)
				{
                    return m_stack[m_nPosition];
				}
                return default(T);
			}
		}
		
		
	}
}
