// Stand-in namespaces of the controller library that the editor's files import but take nothing from.
namespace DRAVEVIO.Robotics.Dcl.Analog { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Base { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Data { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Diagnostics { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.EventLog { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Expression { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Factory { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.PosAndOri { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Runtime { class Ns { } }
namespace DRAVEVIO.Robotics.Dcl.Taf { class Ns { } }
namespace DRAVEVIO.Robotics.Controllers.CfgDomain { class Ns { } }
namespace DRAVEVIO.Robotics.Controllers.Messaging { class Ns { } }
namespace DRAVEVIO.Robotics.Common { class Ns { } }
namespace DRAVEVIO.Robotics.Common.Diagnostics { class Ns { } }
namespace Dcl.Cfg { class Ns { } }
