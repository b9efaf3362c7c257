/*
 * Resolves where RAPID program and module files are stored, using the HOME environment variable,
 * fixed default file names, the controller's system path and stored editor settings. A static
 * constructor reads HOME once and keeps it in the only shared state: a home path and a last-used
 * directory. Every settings access creates its own FPEditorSysSettings and disposes it in finally,
 * so no settings object outlives a call. Most members send a GeneralException to
 * ExceptionHelp.ReThrowException and other exceptions to ExceptionHelp.GenerateException; the path
 * getters and setters route all exceptions to GenerateException.
 */
using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Settings;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
  public class TpsRapidFileManager
  {
    #region static section


    private const string _THISNAME = "TpsRapidFileManager.cs";
    /// <summary>
    /// Runs once, before the first member is used. If HOME is read, a trailing slash is added so
    /// file names can be appended directly, e.g. "/home" becomes "/home/", and that value also
    /// seeds the last directory. If the lookup throws, home falls back to "/" and the last
    /// directory stays null.
    /// </summary>
    static TpsRapidFileManager()
    {
      bool haveException = false;
      try
      {
        using (FileSystem fileSystem = new FileSystem())
        {
          _homeDirectoryPath = fileSystem.GetEnvironmentVariable("HOME");
        }
      }
      catch (GeneralException exception)
      {
        haveException = true;
        ExceptionHelp.TraceHandledSystemExceptions(_THISNAME, "TpsRapidFileManager", exception);
      }
      catch (SystemException exception)
      {
        haveException = true;
        ExceptionHelp.HandleException(_THISNAME, "TpsRapidFileManager", exception);
      }
      finally
      {
        // The flag lets this finally block tell the failed lookup from the successful one, since
        // it runs in both cases.
        if (haveException)
        {
          _homeDirectoryPath = "/";
          _lastDirectoryPath = null;
        }
        else
        {
          if (!_homeDirectoryPath.EndsWith("/"))
          {
            _homeDirectoryPath += "/";
          }
          _lastDirectoryPath = _homeDirectoryPath;
        }
      }
    }

    public static string DefaultProgramFilename
    {
      get { return "Program01.pgf"; }
    }

    public static string DefaultProgramName
    {
      get { return "Program01"; }
    }

    /// <summary>
    /// Asks the controller for its system path; both arguments go by ref, and only the module path
    /// is returned while the drive is dropped.
    /// </summary>
    public static string DefaultModulePath(Controller ctrl)
    {
      string result = string.Empty;
      try
      {
        string drive = null;
        string modulePath = null;
        ctrl.GetSystemPath(ref modulePath, ref drive);
        result = modulePath;
        return result;
      }
      catch (GeneralException exception)
      {
        ExceptionHelp.ReThrowException(_THISNAME, "get_DefaultProgramPath", exception);
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "get_DefaultProgramPath", exception);
      }
      // Reached only when an exception handler returns without throwing, so the result is still
      // the empty string.
      return result;
    }

    public static string DefaultModuleFilename
    {
      get { return "Module01.mod"; }
    }

    public static string DefaultModuleName
    {
      get { return "Module01"; }
    }

    /// <summary>
    /// Writes the path into the editor settings' ProgramPath; the settings object is disposed
    /// whether or not the write succeeds.
    /// </summary>
    public static void ProgramSavedAt(string path)
    {
      FPEditorSysSettings editorSettings = null;
      try
      {
        editorSettings = new FPEditorSysSettings();
        editorSettings.ProgramPath = path;
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "ProgramSavedAt", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
    }

    /// <summary>
    /// Returns the stored ProgramPath; the finally block disposes the settings after the return
    /// value has been read.
    /// </summary>
    public static string ProgramSaveLocation()
    {
      FPEditorSysSettings editorSettings = null;
      try
      {
        editorSettings = new FPEditorSysSettings();
        return editorSettings.ProgramPath;
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "ProgramSaveLocation", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
      // Only reached if the handler returns without throwing.
      return string.Empty;
    }

    /// <summary>
    /// Module counterpart of ProgramSavedAt, writing ModulePath.
    /// </summary>
    public static void ModuleSavedAt(string path)
    {
      FPEditorSysSettings editorSettings = null;
      try
      {
        editorSettings = new FPEditorSysSettings();
        editorSettings.ModulePath = path;
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "ModuleSavedAt", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
    }

    /// <summary>
    /// Module counterpart of ProgramSaveLocation, returning ModulePath or the empty string.
    /// </summary>
    public static string ModuleSaveLocation()
    {
      FPEditorSysSettings editorSettings = null;
      try
      {
        editorSettings = new FPEditorSysSettings();
        return editorSettings.ModulePath;
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "ModuleSaveLocation", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
      return string.Empty;
    }

    /// <summary>
    /// Calls StoreSettings on a new settings instance; unlike the path setters above, a
    /// GeneralException is passed to ReThrowException here.
    /// </summary>
    public static void StoreUsedPaths()
    {
      FPEditorSysSettings editorSettings = null;
      try
      {
        editorSettings = new FPEditorSysSettings();
        editorSettings.StoreSettings();
      }
      catch (GeneralException exception)
      {
        ExceptionHelp.ReThrowException(_THISNAME, "StoreUsedPaths", exception);
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "StoreUsedPaths", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }

        editorSettings = null;
      }
    }
    #endregion

    #region file system section

    /// <summary>
    /// Assigned only by the static constructor and always ends with "/": either HOME with a slash
    /// appended or "/" itself.
    /// </summary>
    private static string _homeDirectoryPath;

    public static string HomeDirectoryPath
    {
      get { return _homeDirectoryPath; }
    }

    /// <summary>
    /// Starts as the home path, or null if reading HOME failed; the public setter stores any value
    /// without checks, including null.
    /// </summary>
    private static string _lastDirectoryPath;

    public static string LastDirectoryPath
    {
      get { return _lastDirectoryPath; }
      set { _lastDirectoryPath = value; }
    }

    /// <summary>
    /// Returns the configured default program directory only when it is non-empty and FileSystem
    /// reports that the directory exists; a configured directory that no longer exists yields the
    /// empty string.
    /// </summary>
    public static string DefaultRapidProgramPath
    {
      get
      {
        FPEditorSysSettings editorSettings = null;
        try
        {
          editorSettings = new FPEditorSysSettings();
          string rapidProgramPath = editorSettings.ProgramDefaultPath;
          // Empty or null settings skip the existence check and fall through to the empty-string
          // result.
          if ((rapidProgramPath != null) && (rapidProgramPath != string.Empty))
          {
            using (FileSystem fileSystem = new FileSystem())
            {
              if (fileSystem.DirectoryExists(rapidProgramPath))
              {
                return rapidProgramPath;
              }
            }
          }
        }
        catch (GeneralException exception)
        {
          ExceptionHelp.ReThrowException(_THISNAME, "get DefaultRapidProgramPath", exception);
        }
        catch (Exception exception)
        {
          ExceptionHelp.GenerateException(_THISNAME, "get DefaultRapidProgramPath", exception);
        }
        finally
        {
          if (editorSettings != null)
          {
            editorSettings.Dispose();
          }
          editorSettings = null;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// path is set to empty before the try so the out parameter is assigned on every route,
    /// including when a handler returns without throwing; otherwise the settings object fills it by
    /// ref and decides the returned flag.
    /// </summary>
    public static bool UseDefaultRapidProgramPath(out string path)
    {
      FPEditorSysSettings editorSettings = null;
      path = string.Empty;
      try
      {
        editorSettings = new FPEditorSysSettings();
        return editorSettings.UseProgramDefaultPath(ref path);
      }
      catch (GeneralException exception)
      {
        ExceptionHelp.ReThrowException(_THISNAME, "get UseDefaultRapidProgramPath", exception);
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "get UseDefaultRapidProgramPath", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
      // False together with the empty path signals that no default could be obtained.
      return false;
    }

    /// <summary>
    /// Same rule as DefaultRapidProgramPath, applied to ModuleDefaultPath.
    /// </summary>
    public static string DefaultRapidModulePath
    {
      get
      {
        FPEditorSysSettings editorSettings = null;
        try
        {
          editorSettings = new FPEditorSysSettings();
          string defaultModulePath = editorSettings.ModuleDefaultPath;
          if ((defaultModulePath != null) && (defaultModulePath != string.Empty))
          {
            using (FileSystem fileSystem = new FileSystem())
            {
              if (fileSystem.DirectoryExists(defaultModulePath))
              {
                return defaultModulePath;
              }
            }
          }
        }
        catch (GeneralException exception)
        {
          ExceptionHelp.ReThrowException(_THISNAME, "get DefaultRapidModulePath", exception);
        }
        catch (Exception exception)
        {
          ExceptionHelp.GenerateException(_THISNAME, "get DefaultRapidModulePath", exception);
        }
        finally
        {
          if (editorSettings != null)
          {
            editorSettings.Dispose();
          }
          editorSettings = null;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Module counterpart of UseDefaultRapidProgramPath; path is empty unless UseModuleDefaultPath
    /// fills it.
    /// </summary>
    public static bool UseDefaultRapidModulePath(out string path)
    {
      FPEditorSysSettings editorSettings = null;
      path = string.Empty;
      try
      {
        editorSettings = new FPEditorSysSettings();
        return editorSettings.UseModuleDefaultPath(ref path);
      }
      catch (GeneralException exception)
      {
        ExceptionHelp.ReThrowException(_THISNAME, "get UseDefaultRapidModulePath", exception);
      }
      catch (Exception exception)
      {
        ExceptionHelp.GenerateException(_THISNAME, "get UseDefaultRapidModulePath", exception);
      }
      finally
      {
        if (editorSettings != null)
        {
          editorSettings.Dispose();
        }
        editorSettings = null;
      }
      return false;
    }
    #endregion
  }

}
