/*
 * Shares one CopyPasteObject among callers through a static, reference-counted instance.
 * CreateCopyPasteManager builds the instance and its lock object on the first call and adds one to
 * a user count on each call that returns an instance. Dispose takes one off that count; when it
 * reaches zero, the instance, its CopyPasteObject and the lock are dropped, so the next create
 * starts fresh. Each Create call should be matched by exactly one Dispose.
 */
using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
  /// internal class TpsRapidCopyPasteManger 
  internal class TpsRapidCopyPasteManger : IDisposable
  {
    /// <summary>
    /// Held copy/paste data; the CopyPasteObject property reads and writes it only inside a lock on
    /// _lockObject.
    /// </summary>
    private CopyPasteObject          _copyPasteObject;
    private static TpsRapidCopyPasteManger _copyPasteManager;
    /// <summary>
    /// Number of Create calls not yet matched by Dispose; it decides when the shared instance is
    /// released.
    /// </summary>
    private static int                     _nOfInstances;
    private static object                  _lockObject;

    public CopyPasteObject CopyPasteObject
    {
      get
      {
        // Locking on the static lock object keeps reads and writes from different callers from
        // overlapping.
        lock (_lockObject)
        {
          return _copyPasteObject;
        }
      }

      set
      {
        lock (_lockObject)
        {
          _copyPasteObject = value;
        }
      }
    }

    //-------------------------------------------------------------------------
    #region Create, Construct, Dispose

    public static TpsRapidCopyPasteManger CreateCopyPasteManager()
    {
      try
      {
        // The instance is created lazily, and the lock object is created with it, because the
        // property needs the lock.
        if ( _copyPasteManager == null )
        {
          _copyPasteManager = new TpsRapidCopyPasteManger();
          _lockObject = new object();
        }

        // if copyPasteManager != null. Monitor it's usage
        if ( _copyPasteManager != null )
        {
          // Every Create call is counted, whether or not it built the instance. For example, two
          // Creates and one Dispose leave the count at 1, so the instance stays alive.
          _nOfInstances++;
        }

        return _copyPasteManager;
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException("TpsRapidCommandInterface.cs", "CreateCopyPasteManager", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException("TpsRapidCommandInterface.cs", "CreateCopyPasteManager", exception);
      }

      return null;
    }


    private TpsRapidCopyPasteManger()
    {
      try
      {
        _copyPasteObject = new CopyPasteObject();
      }
      catch ( GeneralException  exception )
      {
        ExceptionHelp.ReThrowException(this, "TpsRapidCopyPasteManger", exception);
      }
    }
    #endregion


    public void Dispose()
    {
      try
      {
        _nOfInstances--;

        // if no more users release it
        if ( _nOfInstances <= 0 )
        {
          // When the last user disposes, clearing all three statics lets a later Create build a
          // new instance with a new CopyPasteObject.
          _copyPasteObject = null;
          _copyPasteManager = null;
          _lockObject = null;
        }

        // An extra Dispose is traced, and the count goes back to 0. For example, at count 0 a
        // Dispose gives -1, which is reset to 0, so the next Create counts from 1 again.
        if ( _nOfInstances < 0 )
        {
          _nOfInstances = 0;

          NetTrace.Write("[TpsViewRapid].TpsRapidCopyPasteManger: Too many Dispose()\n");
        }
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "Dispose", exception);
      }
    }
  }
}
