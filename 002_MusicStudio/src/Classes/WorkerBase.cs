using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
  /// <summary>
  /// Abstract interface for long lasting / blocking tasks such as converting tracks.
  /// </summary>
  public abstract class WorkerBase : IWorker
  {
    #region Protected method to be implemented
    /// <summary>
    /// This method has to be overridden. The function is kept genric so no 
    /// arguments need to passed. The inheriting class just has to store
    /// the necessary arguments.
    /// 
    /// DoExecute can throw exceptions. If the usesr aborts execution, an
    /// exception is thrown, that has to be caught in the inheriting class.
    /// </summary>
    protected abstract void DoExecute();
    #endregion

    #region Public Events
    /// <summary>
    /// Produce a progress call from time to time.
    /// </summary>
    public event Types.ProgressHandler Progress;
    /// <summary>
    /// If the worker encounters issues it can't handle without user interaction,
    /// it fires this event. For handling of progress or abort
    /// the progress event is used.
    /// </summary>
    public event Types.WorkerContinueWarningHandler OnAskForContinue;
    #endregion

    #region Ctor/Dtor
    /// <summary>
    /// Basic ctor.
    /// </summary>
    public WorkerBase()
    {
      m_failedFiles = new List<string>();
      m_doneFiles = new List<string>();
      
      DoThrowExceptionsOnExecute = true;
      FireProgressTimeoutMillis = 100;
      Aborted = false;
      NumLoggedErrors = 0;
    }
    /// <summary>
    /// Basic dtor.
    /// </summary>
    ~WorkerBase()
    {
      // Only drops the references; the lists own no unmanaged resources.
      m_failedFiles = null;
      m_doneFiles = null;
    }
    #endregion

    #region Members
    private string m_logFileContent = "";
    private List<string> m_failedFiles;
    private List<string> m_doneFiles;
    #endregion

    #region Public Misc Properties
    /// <summary>
    /// Progress timeout in milliseconds. Default 100ms.
    /// </summary>
    public int FireProgressTimeoutMillis { get; set; }
    #endregion

    #region Functions / Events for / from IWorker
    /// <summary>
    /// Default implementation for IWorker.
    /// Resets the state and runs DoExecute. An exception is stored
    /// as LastError; it is rethrown if DoThrowExceptionsOnExecute is set
    /// and no user message was given.
    /// </summary>
    public void Execute()
    {
      // The lists are cleared rather than replaced, so any reference a caller holds stays valid
      // but is emptied on each run.
      m_failedFiles.Clear();
      m_doneFiles.Clear();
      
      // Reset states.
      LastError = null;
      LastErrorUserMessage = null;
      // Reset before DoExecute so that errors from an earlier run are not counted again.
      NumLoggedErrors = 0;
      m_logFileContent = "";

      try
      {
        try
        {
          DoExecute();
        }
        catch (System.Exception ex)
        {
          LastError = ex;
          if (DoThrowExceptionsOnExecute)
          {
            // If a subclass set a user message before throwing, the exception is kept in LastError
            // and not rethrown, because the failure has already been described.
            if (LastErrorUserMessage == null || LastErrorUserMessage.Length < 1)
              throw;
          }
        }
      }
      // Since we don't catch all the exceptions in the inheriting classes for simplicity,
      // we want to remove the temp memory data manager, before the main window
      // tries to remove it and notices an exception on cross thread memory removal.
      finally
      {
        // Runs even when the exception is rethrown. It frees the temp memory on the worker's
        // thread, and the forced GC with finalizers releases objects that are still holding it.
        Interop.MusicStudio.ClearTempDataMemoryManager();
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }
    /// <summary>
    /// fireProgress calls Progress only if the progress changed by at least
    /// 0.005 or went backwards.
    /// </summary>
    /// <param name="progressType"></param>
    /// <param name="progressText"></param>
    /// <param name="progress"></param>
    protected void fireProgress(Types.ProgressType progressType, string progressText, double progress)
    {
      if (Progress == null)
        return;

      // Throttles calls to steps of 0.005 or more, and lets a drop always through so a reset to 0
      // is reported.
      if (progress - lastProgress >= 0.005 || progress < lastProgress)
      {
        lastProgress = progress;
        // A false return from the handler means the user cancelled, and Aborted is set. This is
        // only checked when the call is not throttled.
        this.Aborted = !Progress(progressType, progressText, progress);
      }
    }

    protected bool HasProgressListener()
    {
      return (this.Progress != null);
    }

    protected bool DoAskForContinue(string sMessage, int nSecondsToAutoContinue = 30, bool bDefaultResult = true)
    {
      // With no listener the default answer is used without waiting.
      if (OnAskForContinue == null)
        return bDefaultResult;

      return OnAskForContinue(sMessage, nSecondsToAutoContinue);
    }

    /// <summary>
    /// The last progress value that was fired.
    /// </summary>
    private double lastProgress = -1.0d;

    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public virtual bool Aborted { get; set; }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public bool DoThrowExceptionsOnExecute { get; set; }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public string LogFileContent
    {
      get
      {
        return m_logFileContent;
      }
      protected set
      {
        m_logFileContent = value;
      }
    }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public int NumLoggedErrors { get; protected set; }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public List<string> FailedFiles
    {
      get { return m_failedFiles; }
    }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public List<string> DoneFiles
    {
      get { return m_doneFiles; }
    }
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public string LastErrorUserMessage { get; protected set; }
    /// <summary>
    /// the last Occured during Execution.
    /// For internal use.
    /// </summary>
    private System.Exception m_lastError;
    /// <summary>
    /// Queries / sets of interface IWorker.
    /// See there for details.
    /// </summary>
    public virtual Exception LastError
    {
      get { return m_lastError; }
      protected set
      {
        // Setting the same exception again does not count it twice, and setting null only clears
        // it. Each new non-null error increments NumLoggedErrors and appends its message as one
        // line of the log text.
        if (m_lastError == value)
          return;

        m_lastError = value;

        if (m_lastError != null)
        {
          NumLoggedErrors++;
          if (m_logFileContent != null)
            m_logFileContent += m_lastError.Message + System.Environment.NewLine;
        }
      }
    }
    #endregion

  }
}
