/*
 * Holds the fields the editor control's partial files share, among them the editor, command bar,
 * open dialogs and grant, and exposes the controller server through CtrlServer.
 */
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dse;
using DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Rapid.Tools;
using DRAVEVIO.Robotics.Rapid.UserInterface.Framework;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls {
  /// <summary>
  /// RAPID editor control.
  /// </summary>
  public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects {
    /// <summary>
    /// Its being non-null is one condition for offering the cursor button in the warn-at-start box.
    /// </summary>
    private Grant _grantDEBUG;
    internal TpsCtrlRapidEditor _tpsCtrlRapidEditor;
    private CommandBar _cmdBar;
    private TpsCtrlDockedMessageBox _tpsCtrlDockedMessageBox;
    internal DRAVEVIO.Robotics.Tps.Rapid.TpsRapidCommandInterface _commandInterface;
    private TpsCtrlRapidDataArrayElements rdArrElements;
    /// <summary>
    /// The open warn-at-start box, or null when none is shown.
    /// </summary>
    private System.Windows.Forms.Control _msgBoxWarnAtStart;

    #region Get/Set
    /// <summary>
    /// Gets the ControllerServer component for this control.
    /// </summary>
    internal ControllerServer CtrlServer {
      get {
        // Reads the shared ControllerAPI from Rapid.TpsTafCtrlAPI on each access instead of
        // caching it.
        return Rapid.TpsTafCtrlAPI.ControllerAPI;
      }
    }

    #endregion Get/Set
  }
}
